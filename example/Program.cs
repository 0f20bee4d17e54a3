// The host's part: what the mod loader and the game do.
using System.Linq;using UnityEngine;using Unity.Netcode;using GameNetcodeStuff;using JALRINIA.Sigjak;using static System.Console;
// Creating the plug-in's GameObject comes first; the session, players, round and nodes are all set
// up after it.
new GameObject().AddComponent<Plugin>();
NetworkManager.Singleton=new(){IsListening=true,IsServer=true,ConnectedClientsIds=[0,1]};
PlayerControllerB Player()=>new GameObject().AddComponent<PlayerControllerB>();var host=Player();var guest=Player();guest.actualClientId=1;
host.transform.position=guest.transform.position=new(50,0,0);var round=StartOfRound.Instance=new(){allPlayerScripts=[host,guest],localPlayerController=host};
RoundManager.Instance=new(){insideAINodes=[new(){transform={position=new(0,0,8)}},new(){transform={position=new(8,0,0)}}]};
// Each pass is one landing: the flag is up for one frame, then down for one. Passes repeat until a
// SigjakAI has put itself in Instances on spawn.
while(Plugin.Instances.Count==0){WriteLine("The ship lands.");round.shipHasLanded=true;Time.Step();round.shipHasLanded=false;Time.Step();}
round.shipHasLanded=true;var ai=Plugin.Instances.Values.First();
// 160 frames of the default 0.05 s step make 8 s per scene, printed every 20 frames, that is once
// a second.
void Run(string what){WriteLine("-- "+what);for(int i=1;i<=160;i++){Time.Step();if(i%20==0)WriteLine($"{Time.time,3:F0}s {ai.transform.position} target={ai.TargetIndex} moving={ai.Moving} watched={ai.Watched} fear={host.fearLevel} yaw={host.transform.rotation.eulerAngles.y:F0}");}}
Run("Players far: it wanders");
guest.transform.position=new(0,0,10);Run("Player 1 near: it follows and stops");
// At yaw 0 the host faces +z, and the Sigjak stands 4 units ahead of it on that axis.
guest.transform.position=new(50,0,0);host.transform.position=ai.transform.position-new Vector3(0,0,4);Run("The host faces it: it freezes; fear");
// Yaw 180 turns the host's forward to -z, away from the Sigjak.
host.transform.rotation=Quaternion.Euler(0,180,0);Run("The host looks away: it moves; the view turns back");
