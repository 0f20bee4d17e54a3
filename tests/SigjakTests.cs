/*
 * Tests the plug-in against the stubs. Each test gets a fresh plug-in, Join builds a two-player
 * session as host or client, and Spawn copies the registered prefab under a chosen network id.
 * Sends are read back from the stub's Sent list and fed in through Deliver. Dispose destroys every
 * live component between tests.
 */
using System.IO;using System.Linq;using GameNetcodeStuff;using HarmonyLib;using JALRINIA.Sigjak;using LethalLib.Modules;using Unity.Netcode;using UnityEngine;using Xunit;using static JALRINIA.Sigjak.Plugin;using static UnityEngine.Object;
// One class, run in turn: the plug-in's settings are static.
public class SigjakTests:System.IDisposable{
 readonly StringWriter log=new();Plugin plugin;NetworkManager net;PlayerControllerB[] players;
 const string Cfg="BepInEx/config/aj.sigjak.cfg";
 public SigjakTests(){System.Console.SetOut(log);Start();}
 public void Dispose(){foreach(var c in FindObjectsOfType<Component>())Destroy(c.gameObject);}
 void Start(){plugin=new GameObject().AddComponent<Plugin>();}
 // Player i is client i, at x=90+i.
 void Join(bool server,int local=0){
  players=[..new[]{0,1}.Select(i=>{var p=new GameObject().AddComponent<PlayerControllerB>();p.actualClientId=(ulong)i;p.transform.position=new(90+i,0,0);return p;})];
  StartOfRound.Instance=new(){allPlayerScripts=players,localPlayerController=players[local]};RoundManager.Instance=new(){insideAINodes=[new()]};
  net=NetworkManager.Singleton=new(){IsListening=true,IsServer=server,ConnectedClientsIds=[0,1,2]};Time.Step();}
 /// <summary>
 /// The id is set before Spawn, and the stub keeps it when it is non-zero, so a host copy and a
 /// client copy can share it.
 /// </summary>
 SigjakAI Spawn(ulong id=0){var g=Instantiate(Enemies.Registered.Last().Type.enemyPrefab);var o=g.GetComponent<NetworkObject>();o.NetworkObjectId=id;g.SetActive(true);o.Spawn();return g.GetComponent<SigjakAI>();}
 void Run(float seconds){for(float end=Time.time+seconds;Time.time<end;)Time.Step();}
 void Deliver(string channel,ulong sender,byte[] bytes=null)=>net.CustomMessagingManager.Deliver(channel,sender,bytes??[]);
 Message[] Sent(string channel)=>[..net.CustomMessagingManager.Sent.Where(s=>s.Channel==channel)];

 [Fact]public void Load(){
  // The asserts expect an older revision's FollowingSpeed and StoppingDistance to be reset to
  // their defaults, RotationSpeed 50 to be kept, and the revision to be rewritten as 7.
  Destroy(plugin.gameObject);File.WriteAllText(Cfg,"Internal.SettingsRevision = 3\nMovement.FollowingSpeed = 0.7\nMovement.RotationSpeed = 50\nMovement.StoppingDistance = 20");
  Start();var(type,rarity)=Enemies.Registered.Last();
  Assert.Equal((0.9f,50f,8f,true),(Follow,Turn,StopDistance,File.ReadAllText(Cfg).Contains("Internal.SettingsRevision = 7")));
  Assert.Equal((0,6,true,true,"Sigjak"),(rarity,type.MaxCount,type.spawningDisabled,Harmony.HasAnyPatches("aj.sigjak.camera"),type.enemyPrefab.GetComponentsInChildren<ScanNodeProperties>(true)[0].headerText));
  // Hiding the bundle file makes the load fail; the plug-in should then disable itself and log the
  // error.
  Destroy(plugin.gameObject);File.Move("sigjakassets","moved");Start();File.Move("moved","sigjakassets");
  File.Delete(Cfg);Assert.False(plugin.enabled);Assert.Matches("(?s)SIGJAK_REGISTERED.*Could not load sigjakassets",log.ToString());}
 [Fact]public void SessionAndUnload(){
  Join(true);net.CustomMessagingManager=new();Time.Step();
  Join(false,1);net.Shutdown();Time.Step();Time.Step();Assert.Matches("(?s)role=host.*role=host.*role=client.*NETWORK_CLEANUP(?!.*CLEANUP)",log.ToString());
  // Once the plug-in is destroyed, the stub's Deliver finds no handler for the channel and throws.
  Join(true);Destroy(plugin.gameObject);Assert.ThrowsAny<System.Exception>(()=>Deliver(RefreshChannel,1));Assert.False(Harmony.HasAnyPatches("aj.sigjak.camera"));}
 [Fact]public void StateToClients(){
  Join(true);var a=Spawn();a.TargetIndex=1;Broadcast(a,true);a.transform.position=new(2,0,2);Broadcast(a,false);var states=Sent(StateChannel);
  // The newer states[3] is delivered before the older states[0], so Receive drops states[0].
  // Angle, set to 1 here, is expected back at 35 from the state message.
  Join(false,1);var b=Spawn(a.NetworkObjectId);Angle=1;Deliver(StateChannel,0,states[3].Bytes);Deliver(StateChannel,0,states[0].Bytes);
  Assert.Equal((6,35f,1,false,"(2.0, 0.0, 2.0)"),(states.Sum(s=>(int)s.Client),Angle,b.TargetIndex,b.Moving,b.transform.position.ToString()));}
 [Fact]public void Refresh(){
  // Two requests in quick succession should give one reliable reply, and a third after 1.1 s
  // another, so the client ids read "11".
  Join(true);Spawn();Deliver(RefreshChannel,1);Deliver(RefreshChannel,1);Run(1.1f);Deliver(RefreshChannel,1);
  Assert.Equal("11",string.Concat(Sent(StateChannel).Where(s=>s.Delivery==NetworkDelivery.ReliableSequenced).Select(s=>s.Client)));}
 [Fact]public void Gaze(){
  // Receive puts the Sigjak 5 units ahead of player 1, who faces +z, and makes player 1 its
  // target; turning to yaw 180 then ends the gaze.
  Join(false,1);Spawn(7).Receive(new(91,0,5),default,1,1,true,1);Time.Step();Time.Step();players[1].transform.rotation=Quaternion.Euler(0,180,0);Time.Step();
  var gaze=Sent(GazeChannel);Assert.Equal((0ul,2,0ul),(Sent(RefreshChannel)[0].Client,gaze.Length,gaze[1].Client));
  // Only a gaze from the target's client, id 1, is expected to count.
  Join(true);var a=Spawn(7);a.TargetIndex=1;Deliver(GazeChannel,0,gaze[0].Bytes);Assert.False(a.Watched);Deliver(GazeChannel,1,gaze[0].Bytes);Assert.True(a.Watched);}
 [Fact]public void NaturalSpawns(){
  // Over 20 landings, Weight 0 yields no Sigjak and 1000 yields one, which matches w/1000.
  Join(true);var r=StartOfRound.Instance;foreach(var w in new[]{0,1000}){Weight=w;for(int i=0;i<20&&Instances.Count==0;i++){r.shipHasLanded=true;Run(.2f);r.shipHasLanded=false;Time.Step();}
  Assert.Equal(w/1000,Instances.Count);}Assert.Contains("SIGJAK_NATURAL_SPAWN at (0.0, 0.0, 0.0)",log.ToString());}
 [Fact]public void HostAI(){
  // 1.75° is one frame's turn, Turn×0.05, toward a target lying on +x.
  Join(true);var a=Spawn();Assert.Single(a.meshRenderers);var p=players[1];p.transform.position=new(10,0,0);Time.Step();Assert.Equal((1,true,1.75f),(a.TargetIndex,a.Moving,a.transform.rotation.eulerAngles.y));
  Run(12);Assert.False(a.Moving);Assert.InRange(Vector3.Distance(a.transform.position,p.transform.position),1.9f,2f);
  // The pause after the gaze ends is expected to last more than 3.5 s and less than 4.1 s.
  a.ReportGaze(true);p.transform.position=new(20,0,0);Run(1);a.ReportGaze(false);Run(3.5f);Assert.False(a.Moving);Run(.6f);Assert.True(a.Moving);
  p.transform.position=new(60,0,0);Time.Step();Assert.Equal(-1,a.TargetIndex);}
 [Fact]public void Fear(){
  // One frame spent looking away restarts the gaze timer, so fear comes only between 2 s and 2.6 s
  // after that frame.
  Join(true);Spawn();var p=players[0];p.transform.position=new(0,0,-4);Run(2);p.transform.rotation=Quaternion.Euler(0,180,0);Time.Step();p.transform.rotation=default;Run(2);Assert.Equal(0,p.fearLevel);Run(.6f);Assert.Equal(1,p.fearLevel);}
 [Fact]public void CameraPull(){
  // The pull first leaves the view at yaw -1; with the pull off, the next 10° of input simply adds
  // to give 9.
  Join(true);Spawn().transform.position=new(80,0,0);var p=players[0];Time.Step();p.lookInput=10;Time.Step();Assert.Equal(-1f,p.transform.rotation.eulerAngles.y,3);
  PullEnabled=false;Time.Step();Assert.Equal(9f,p.transform.rotation.eulerAngles.y,3);}
}
