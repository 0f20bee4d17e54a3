/*
 * Harmony runs the prefix and the postfix around the player's look-input method. The prefix passes
 * the yaw from before the game turned the body to the postfix through __state.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using static JALRINIA.Sigjak.Plugin;
namespace JALRINIA.Sigjak;
// While an unwatched Sigjak moves toward the local player in range, the view turns toward it.
[HarmonyPatch(typeof(PlayerControllerB),"PlayerLookInput")]
static class CameraPullPatch {
    static void Prefix(PlayerControllerB __instance,out float __state){__state=__instance.thisPlayerBody.rotation.eulerAngles.y;}
    static void Postfix(PlayerControllerB __instance,float __state){
        if(!PullEnabled)return;var body=__instance.thisPlayerBody;
        foreach(var a in Instances.Values){
            var d=a.transform.position-body.position;if(!a.Moving||a.Watched||a.Target!=__instance||d.magnitude>PullRange)continue;
            // Scales this frame's own turn by PullInputMultiplier, then turns at most
            // PullSpeed×deltaTime toward the bearing; Atan2(x,z) gives 0° along +z and 90° along
            // +x.
            float yaw=__state+Mathf.DeltaAngle(__state,body.rotation.eulerAngles.y)*PullInputMultiplier;
            body.rotation=Quaternion.Euler(0,Mathf.MoveTowardsAngle(yaw,System.MathF.Atan2(d.x,d.z)*Mathf.Rad2Deg,PullSpeed*Time.deltaTime),0);return;
        }
    }
}
