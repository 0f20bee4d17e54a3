using GameNetcodeStuff;
using UnityEngine;
using static JALRINIA.Sigjak.Plugin;
namespace JALRINIA.Sigjak;
sealed class SigjakAI : EnemyAI {
    internal int TargetIndex=-1;internal uint StateRevision;internal bool Moving,Watched;
    float watchedAt=-1e9f;
    static PlayerControllerB[] Players=>StartOfRound.Instance.allPlayerScripts;
    internal PlayerControllerB Target=>TargetIndex>=0&&TargetIndex<Players.Length?Players[TargetIndex]:null;
    public override void OnNetworkSpawn(){Instances[NetworkObjectId]=this;if(SessionIsServer)agent.enabled=true;}
    public override void OnNetworkDespawn(){Instances.Remove(NetworkObjectId);}
    internal void ReportGaze(bool watched){if(watched||Watched)watchedAt=Time.time;Watched=watched;}
    internal void Receive(Vector3 pos,Quaternion rot,int target,ulong targetId,bool moving,uint revision){
        if(revision<=StateRevision)return;StateRevision=revision;
        transform.position=pos;transform.rotation=rot;Moving=moving;TargetIndex=targetId==ulong.MaxValue?-1:target;
    }
}
