/*
 * Reads and clamps the mod's settings, resetting stored values that still match older defaults,
 * then loads the asset bundle and builds an inactive network enemy template with natural spawning
 * disabled. Each frame, Update binds three named-message handlers to the current Netcode session
 * through the session lease and ticks natural spawns. Clients send gaze reports and refresh
 * requests to the server. The server answers with state snapshots, and each snapshot also
 * overwrites the client's static gaze and camera-pull settings, so clients follow the host's
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LethalLib.Modules;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using GameNetcodeStuff;


namespace JALRINIA.Sigjak;
[BepInPlugin("aj.sigjak","Sigjak","0.1.13")][BepInDependency("evaisa.lethallib")]
public sealed class Plugin : BaseUnityPlugin {
    internal static Plugin I; internal static GameObject Visual;
    /// <summary>
    /// On clients, Angle, GazeRange, Fear and the Pull values are replaced by every received state
    /// message, so local config only matters on the host.
    /// </summary>
    internal static float Wander, Follow, Turn, Detection, Angle, GazeRange, Away, Fear, StopDistance, PullSpeed, PullRange, PullInputMultiplier;
    internal static bool PullEnabled;
    internal static int Weight;
    internal const string GazeChannel="JALRINIA.Sigjak.Gaze.2",StateChannel="JALRINIA.Sigjak.State.6",RefreshChannel="JALRINIA.Sigjak.Refresh.1";
    readonly NaturalSpawns natural=new NaturalSpawns(); readonly SessionLease sessionLease=new SessionLease(); GameObject enemyPrefab; NetworkManager manager; AssetBundle bundle; Harmony cameraPatch;
    /// <summary>
    /// refreshTimes holds the last accepted refresh time per sender and is emptied with each
    /// session.
    /// </summary>
    readonly Dictionary<ulong,float> refreshTimes=new Dictionary<ulong,float>(); int settingsRevision; internal static bool SessionIsServer{get{var m=NetworkManager.Singleton;return m && m.IsListening && m.IsServer;}}

    /// <summary>
    /// Only the returned value is clamped; the stored config entry keeps whatever was written.
    /// </summary>
    float Setting(string group,string name,float value,float min,float max){
        return Mathf.Clamp(Config.Bind(group,name,value).Value,min,max);
    }
    /// <summary>
    /// Resets a stored value to the current default if it still equals an earlier default. For
    /// FollowingSpeed (default 0.9, previous 0.7), a stored 0.7 becomes 0.9 when the revision is
    /// below 4, and a stored 0.45 also becomes 0.9 when the revision is below 2. Any name other
    /// than the two speeds uses 70 as its oldest default.
    /// </summary>
    float MovementSetting(string name,float value,float previous,float min,float max){
        var config=Config.Bind("Movement",name,value);
        float previousDefault=name=="WanderingSpeed"?0.35f:name=="FollowingSpeed"?0.45f:70f;
        if(settingsRevision<4 && (Mathf.Approximately(config.Value,previous) || (settingsRevision<2 && Mathf.Approximately(config.Value,previousDefault)))) config.Value=value;
        return Mathf.Clamp(config.Value,min,max);
    }
    void Awake() {
        I=this;
        var chance=Config.Bind("Spawning","FacilityWeight",80,"Independent bonus-round chance weight against 100; zero disables natural spawns.");
        Weight=Mathf.Clamp(chance.Value,0,1000);
        // settingsRevision keeps the value read here, so every later check still sees the old
        // revision even after revision.Value is set to 7.
        var revision=Config.Bind("Internal","SettingsRevision",0); settingsRevision=revision.Value;
        // A stored weight of 35 is reset to 80 for revisions below 7. A stored 0 is reset only
        // below revision 6, so a zero chosen after that stays and disables natural spawns.
        if(settingsRevision<7 && (Weight==35 || (settingsRevision<6 && Weight==0))){ chance.Value=80; Weight=80; }
        var wander=Config.Bind("Movement","WanderingSpeed",0.8f);
        if(settingsRevision<6 && Mathf.Approximately(wander.Value,0.65f)) wander.Value=0.8f;
        Wander=Mathf.Clamp(wander.Value,0.01f,3f);
        Follow=MovementSetting("FollowingSpeed",0.9f,0.7f,0.01f,3f);
        Turn=MovementSetting("RotationSpeed",35f,45f,1f,360f);
        StopDistance=Setting("Movement","StoppingDistance",2f,.5f,8f); revision.Value=7;
        Detection=Setting("Detection","Distance",18f,1f,80f);
        Angle=Setting("Gaze","HalfAngleDegrees",35f,1f,89f);
        GazeRange=Setting("Gaze","Range",25f,1f,80f);
        Away=Setting("Gaze","LookAwaySeconds",4f,.1f,60f);
        var fear=Config.Bind("Gaze","FearAfterSeconds",2.5f);
        if(settingsRevision<5 && (Mathf.Approximately(fear.Value,7f) || Mathf.Approximately(fear.Value,4f))) fear.Value=2.5f;
        Fear=Mathf.Clamp(fear.Value,.1f,60f);
        PullEnabled=Config.Bind("CameraPull","Enabled",true).Value;
        var pullSpeed=Config.Bind("CameraPull","DegreesPerSecond",90f);
        if(settingsRevision<7 && (Mathf.Approximately(pullSpeed.Value,24f) || Mathf.Approximately(pullSpeed.Value,32f) || Mathf.Approximately(pullSpeed.Value,42f))) pullSpeed.Value=90f;
        PullSpeed=Mathf.Clamp(pullSpeed.Value,0f,180f);
        PullInputMultiplier=Setting("CameraPull","MouseControlMultiplier",.35f,.1f,1f);
        var pullRange=Config.Bind("CameraPull","Range",18f);
        if(settingsRevision<6 && (Mathf.Approximately(pullRange.Value,10f) || Mathf.Approximately(pullRange.Value,25f) || (settingsRevision<3 && Mathf.Approximately(pullRange.Value,8f)))) pullRange.Value=18f;
        PullRange=Mathf.Clamp(pullRange.Value,1f,80f);
        Config.Save();
        try {
            // The bundle is read from the plugin's own folder. Any throw in this block logs the
            // error and disables the component, which also stops Update.
            bundle=AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Info.Location),"sigjakassets")); if(!bundle) throw new System.Exception("Could not load sigjakassets");
            Visual=bundle.LoadAsset<GameObject>("SigjakVisual"); if(!Visual) throw new System.Exception("SigjakVisual missing");
            Register();
            cameraPatch=new Harmony("aj.sigjak.camera"); cameraPatch.PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo($"SIGJAK_REGISTERED: Imperium display name Sigjak; natural weight={Weight} follow={Follow} turn={Turn} stop={StopDistance} cameraPull={PullEnabled}");
        } catch(System.Exception e){ Logger.LogError(e); enabled=false; }
    }
    void OnDestroy(){ ClearNetworkSession(); if(cameraPatch != null) cameraPatch.UnpatchSelf(); }
    void Register() {
        // ScanSetup receives the visual height, so Visual must already be loaded before Register
        // runs.
        GameObject p=NetworkPrefabs.CreateNetworkPrefab("AJ_SigjakEnemy"); ScanSetup.Add(p, VisualHeight); enemyPrefab=p;
        var vis=Instantiate(Visual,p.transform); vis.name="Visual"; vis.transform.localPosition=Vector3.zero; vis.transform.localRotation=Quaternion.identity;
        // The agent starts disabled and does not apply its own rotation; rotation is left to the
        // AI component.
        var ai=p.AddComponent<SigjakAI>(); var agent=p.AddComponent<NavMeshAgent>(); agent.enabled=false; agent.height=VisualHeight; agent.radius=.18f; agent.baseOffset=0f; agent.speed=Wander; agent.acceleration=1f; agent.angularSpeed=Turn; agent.updateRotation=false; ai.agent=agent;
        // The eye sits at 80% of the visual height, so a 2-unit model puts it at 1.6.
        GameObject eye=new GameObject("Eye"); eye.transform.SetParent(p.transform,false); eye.transform.localPosition=Vector3.up*VisualHeight*.8f; ai.eye=eye.transform;
        ai.meshRenderers=p.GetComponentsInChildren<MeshRenderer>(true); ai.skinnedMeshRenderers=new SkinnedMeshRenderer[0];
        ai.enemyBehaviourStates=new[]{new EnemyBehaviourState()};
        // A child trigger lets normal inflicters hit the visual.
        var collision=new GameObject("EnemyCollision"); collision.transform.SetParent(p.transform,false); collision.layer=19;
        // Centering the capsule at half height makes it span from the base to the top of the
        // model.
        var c=collision.AddComponent<CapsuleCollider>(); c.height=VisualHeight; c.radius=.2f; c.center=Vector3.up*VisualHeight/2f; c.isTrigger=true;
        collision.AddComponent<EnemyAICollisionDetect>().mainScript=ai;
        var et=ScriptableObject.CreateInstance<EnemyType>(); et.name="Sigjak"; et.enemyName="Sigjak"; et.enemyPrefab=p; et.MaxCount=6; et.PowerLevel=0f;
        et.probabilityCurve=AnimationCurve.Constant(0f,1f,1f);
        ai.enemyType=et;
        // The enemy is registered with rarity 0 and then marked spawningDisabled, so it only
        // appears through this mod's own spawning. DontUnloadUnusedAsset keeps the EnemyType alive
        // across unused-asset sweeps.
        Enemies.RegisterEnemy(et,0,Levels.LevelTypes.All,Enemies.SpawnType.Default,null,null); et.PowerLevel=0f; et.spawningDisabled=true; et.hideFlags=HideFlags.DontUnloadUnusedAsset;
        if(p.activeInHierarchy) throw new System.Exception("Network template must be inactive");
    }
    /// <summary>
    /// Reads the BoxCollider each time, so Visual must be loaded and carry that collider.
    /// </summary>
    internal static float VisualHeight=>Visual.GetComponent<BoxCollider>().size.y;
    void ClearNetworkSession(){
        // Clear reports whether the old handlers could be unregistered; a false result is only
        // logged.
        manager=null; refreshTimes.Clear(); bool clean=sessionLease.Clear(); natural.Reset();
        if(!clean)Log("SIGJAK_NETWORK_CLEANUP: old messaging service unavailable; binding cleared safely");
    }
    void Update() {
        var m=NetworkManager.Singleton;
        // Leaving a session drops the binding once, so the next session can bind fresh.
        if(!m || !m.IsListening){ if(sessionLease.Session != null) ClearNetworkSession(); return; }
        var messages=m.CustomMessagingManager; if(messages == null) return;
        // A mismatch means a new manager or messaging instance, and the old handlers are dropped
        // before new ones are registered.
        if(!sessionLease.Matches(m,messages)){
            // manager is set after the clear, because ClearNetworkSession nulls it.
            ClearNetworkSession(); manager=m;
            // The unregister callback goes to the lease, which runs it on the next clear. If any
            // registration throws, the session is cleared and binding is tried again on the next
            // frame.
            try{messages.RegisterNamedMessageHandler(GazeChannel,ReceiveGaze);messages.RegisterNamedMessageHandler(StateChannel,ReceiveState);messages.RegisterNamedMessageHandler(RefreshChannel,ReceiveRefresh);
                sessionLease.Attach(m,messages,()=>{messages.UnregisterNamedMessageHandler(GazeChannel);messages.UnregisterNamedMessageHandler(StateChannel);messages.UnregisterNamedMessageHandler(RefreshChannel);});
                Log($"SIGJAK_NETWORK_READY role={(m.IsServer?"host":"client")} localClientId={m.LocalClientId} version=0.1.13");
            }catch(System.Exception e){ClearNetworkSession();Logger.LogError("SIGJAK_NETWORK_BIND_FAILED "+e);return;}
        }
        // Spawn errors are logged at most once every 10 seconds, using spawnErrorAt.
        try{natural.Tick(enemyPrefab);}
        catch(System.Exception e){if(Time.time>=spawnErrorAt){spawnErrorAt=Time.time+10f;Logger.LogError("SIGJAK_NATURAL_UPDATE_FAILED "+e);}}
    }
    float spawnErrorAt;
    void ReceiveRefresh(ulong sender,FastBufferReader reader){
        // Requests from one sender are throttled to one per second. With accepted requests at
        // t=5.0, a request at 5.6 is dropped and one at 6.1 is served. A dropped request does not
        // move the timestamp.
        if(!SessionIsServer)return; float at; if(refreshTimes.TryGetValue(sender,out at)&&Time.time-at<1)return; refreshTimes[sender]=Time.time;
        // Iterates over a copy of Instances. Each spawned instance is sent reliably to the
        // requester only.
        foreach(var a in new List<SigjakAI>(Instances.Values)) if(a&&a.NetworkObject!=null&&a.NetworkObject.IsSpawned)Broadcast(a,false,true,sender);
    }
    internal static void RequestRefresh(){
        // Only a connected non-host client sends a refresh request.
        var m=NetworkManager.Singleton; if(!(m&&m.IsListening&&!m.IsServer)||m.CustomMessagingManager==null)return;
        // The message carries no payload and goes to the server.
        using(var w=new FastBufferWriter(1,Allocator.Temp))m.CustomMessagingManager.SendNamedMessage(RefreshChannel,NetworkManager.ServerClientId,w,NetworkDelivery.ReliableSequenced);
    }
    void ReceiveGaze(ulong sender,FastBufferReader r){
        if(!SessionIsServer)return;
        r.ReadValueSafe(out ulong id); r.ReadValueSafe(out int target); r.ReadValueSafe(out bool watched);
        // A report counts only if the sender is the instance's current target at the same target
        // index, so reports about an earlier target are ignored.
        if(Instances.TryGetValue(id,out var ai)&&ai.TargetIndex==target&&ai.Target!=null&&ai.Target.actualClientId==sender)ai.ReportGaze(watched);
    }
    void ReceiveState(ulong sender,FastBufferReader r){
        // Only the server may send state, and the host ignores it because it holds the
        // authoritative state.
        if(sender!=NetworkManager.ServerClientId || SessionIsServer)return;
        // Read order must match the write order in Broadcast field for field.
        r.ReadValueSafe(out ulong id); r.ReadValueSafe(out uint revision); r.ReadValueSafe(out Vector3 pos); r.ReadValueSafe(out Quaternion rot);
        r.ReadValueSafe(out int target); r.ReadValueSafe(out ulong targetId); r.ReadValueSafe(out bool moving);
        // Settings are read into the statics before the instance lookup, so they apply even when
        // the id is unknown here.
        r.ReadValueSafe(out Angle); r.ReadValueSafe(out GazeRange); r.ReadValueSafe(out Fear);
        r.ReadValueSafe(out PullEnabled); r.ReadValueSafe(out PullSpeed); r.ReadValueSafe(out PullRange); r.ReadValueSafe(out PullInputMultiplier);
        if(Instances.TryGetValue(id,out var ai))ai.Receive(pos,rot,target,targetId,moving,revision);
    }
    internal static void SendGaze(SigjakAI a,bool watched){
        // Gaze is reported only by clients, and only for spawned instances.
        var m=NetworkManager.Singleton; if(!(m&&m.IsListening&&!m.IsServer&&a.NetworkObject!=null)||!a.NetworkObject.IsSpawned)return;
        // The payload takes 13 bytes (ulong, int, bool), which fits the 32-byte buffer.
        using(var w=new FastBufferWriter(32,Allocator.Temp)){w.WriteValueSafe(a.NetworkObjectId);w.WriteValueSafe(a.TargetIndex);w.WriteValueSafe(watched);m.CustomMessagingManager.SendNamedMessage(GazeChannel,NetworkManager.ServerClientId,w,NetworkDelivery.ReliableSequenced);}
    }
    /// <summary>
    /// recipient ulong.MaxValue means every connected client.
    /// </summary>
    internal static void Broadcast(SigjakAI a,bool moving,bool reliable=false,ulong recipient=ulong.MaxValue){
        var m=NetworkManager.Singleton; if(!m || !AuthorityRules.RunsHostAI(m.IsListening,m.IsServer,a.NetworkObject!=null&&a.NetworkObject.IsSpawned))return;
        using(var w=new FastBufferWriter(128,Allocator.Temp)){
            // StateRevision rises on every call that passes the guard, even when there are no
            // clients to receive it. A missing target is sent as ulong.MaxValue.
            w.WriteValueSafe(a.NetworkObjectId); w.WriteValueSafe(++a.StateRevision); w.WriteValueSafe(a.transform.position);
            w.WriteValueSafe(a.transform.rotation); w.WriteValueSafe(a.TargetIndex); w.WriteValueSafe(a.Target?a.Target.actualClientId:ulong.MaxValue); w.WriteValueSafe(moving);
            w.WriteValueSafe(Angle);w.WriteValueSafe(GazeRange);w.WriteValueSafe(Fear);w.WriteValueSafe(PullEnabled);w.WriteValueSafe(PullSpeed);w.WriteValueSafe(PullRange);w.WriteValueSafe(PullInputMultiplier);
            // The server's own id is skipped, since the host already holds this state.
            foreach(ulong client in m.ConnectedClientsIds) if(client!=NetworkManager.ServerClientId && (recipient==ulong.MaxValue||recipient==client))
                    m.CustomMessagingManager.SendNamedMessage(StateChannel,client,w,reliable?NetworkDelivery.ReliableSequenced:NetworkDelivery.UnreliableSequenced);
        }
    }
    /// <summary>
    /// Keyed by NetworkObjectId; the gaze, state and refresh handlers find instances through it.
    /// </summary>
    internal static readonly Dictionary<ulong,SigjakAI> Instances=new Dictionary<ulong,SigjakAI>();
    /// <summary>
    /// Depends on I, which Awake sets.
    /// </summary>
    internal static void Log(string s){I.Logger.LogInfo(s);}
}
