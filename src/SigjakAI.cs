/*
 * An enemy kept in the shared Instances table under its network id while spawned; the host enables
 * its agent, other machines ask for a refresh. Each frame, where AuthorityRules allows, the host
 * picks a target, steers the agent and broadcasts state at most every 0.2 s. The machine whose
 * local player is the target checks that player's gaze. Receive drops any revision not newer than
 * the last one applied.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using static JALRINIA.Sigjak.Plugin;
namespace JALRINIA.Sigjak;
sealed class SigjakAI : EnemyAI {
    internal int TargetIndex=-1;internal uint StateRevision;internal bool Moving,Watched;
    /// <summary>
    /// watchedAt starts far in the past, so the Away pause has long run out before any gaze.
    /// </summary>
    float watchedAt=-1e9f,gazeSince,broadcastAt;Vector3? wanderTo;
    static PlayerControllerB[] Players=>StartOfRound.Instance.allPlayerScripts;
    internal PlayerControllerB Target=>TargetIndex>=0&&TargetIndex<Players.Length?Players[TargetIndex]:null;
    public override void OnNetworkSpawn(){Instances[NetworkObjectId]=this;if(SessionIsServer)agent.enabled=true;else RequestRefresh();}
    public override void OnNetworkDespawn(){Instances.Remove(NetworkObjectId);}
    float Reach(PlayerControllerB p)=>p&&!p.isPlayerDead&&p.isPlayerControlled?Vector3.Distance(transform.position,p.transform.position):1e9f;
    void Update(){
        var m=NetworkManager.Singleton;if(!m)return;
        if(AuthorityRules.RunsHostAI(m.IsListening,m.IsServer,NetworkObject.IsSpawned))HostAI();
        var t=Target;if(t&&t==StartOfRound.Instance.localPlayerController)LocalGaze(t);
    }
    void HostAI(){
        // Keeps a living target in range, else takes the nearest.
        int old=TargetIndex;float best=Detection;if(Reach(Target)>best)TargetIndex=-1;
        // Runs only when no target was kept. Because of <=, a later player at an equal distance
        // wins: two players both at 5 give index 1.
        if(TargetIndex<0)for(int i=0;i<Players.Length;i++){float r=Reach(Players[i]);if(r<=best){best=r;TargetIndex=i;}}
        // A new target must not inherit the old target's gaze pause.
        if(TargetIndex!=old){Watched=false;watchedAt=-1e9f;}
        var t=Target;var nodes=RoundManager.Instance.insideAINodes;agent.speed=t?Follow:Wander;
        if(!t&&(wanderTo==null||Vector3.Distance(transform.position,wanderTo.Value)<.5f))wanderTo=nodes[Random.Range(0,nodes.Length)].transform.position;
        var d=(t?t.transform.position:wanderTo.Value)-transform.position;
        // Still while watched and for Away seconds after.
        bool still=t&&(Watched||Time.time-watchedAt<Away);
        // The stopping distance applies only to a target; wandering runs right up to the node. The
        // destination is the goal point itself.
        Moving=!still&&d.magnitude>(t?StopDistance:0f);agent.isStopped=!Moving;agent.SetDestination(transform.position+d);
        if(!still)transform.rotation=Quaternion.Euler(0,Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.y,System.MathF.Atan2(d.x,d.z)*Mathf.Rad2Deg,Turn*Time.deltaTime),0);
        if(Time.time>=broadcastAt){broadcastAt=Time.time+.2f;Broadcast(this,Moving);}
    }
    // On the target's machine: does its camera see the eye? Fear seconds of it frighten.
    void LocalGaze(PlayerControllerB t){
        var c=t.gameplayCamera.transform;var d=eye.position-c.position;bool w=Vector3.Angle(c.forward,d)<=Angle&&d.magnitude<=GazeRange,host=SessionIsServer;
        if(w!=Watched){gazeSince=Time.time;if(!host)SendGaze(this,w);}
        if(host)ReportGaze(w);else Watched=w;
        // Moving gazeSince far ahead makes the fright fire once per look; it is reset when the
        // gaze flips.
        if(w&&Time.time-gazeSince>=Fear){gazeSince=1e9f;t.JumpToFearLevel(1f);}
    }
    /// <summary>
    /// The time is also stamped on a change from watched to unwatched, so Away counts from the
    /// moment the gaze ended.
    /// </summary>
    internal void ReportGaze(bool watched){if(watched||Watched)watchedAt=Time.time;Watched=watched;}
    internal void Receive(Vector3 pos,Quaternion rot,int target,ulong targetId,bool moving,uint revision){
        if(revision<=StateRevision)return;StateRevision=revision;
        transform.position=pos;transform.rotation=rot;Moving=moving;TargetIndex=targetId==ulong.MaxValue?-1:target;
    }
}
