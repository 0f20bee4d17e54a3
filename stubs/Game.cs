// Stand-in for the game and LethalLib. The local player turns by lookInput degrees a frame.
using GameNetcodeStuff;using System.Runtime.CompilerServices;using UnityEngine;
public class EnemyBehaviourState{}
public class EnemyType:ScriptableObject{public string enemyName;public GameObject enemyPrefab;public int MaxCount;public float PowerLevel;public AnimationCurve probabilityCurve;public bool spawningDisabled;}
public class EnemyAI:Unity.Netcode.NetworkBehaviour{public UnityEngine.AI.NavMeshAgent agent;public Transform eye;public MeshRenderer[] meshRenderers;public SkinnedMeshRenderer[] skinnedMeshRenderers;public EnemyBehaviourState[] enemyBehaviourStates;public EnemyType enemyType;}
public class EnemyAICollisionDetect:MonoBehaviour{public EnemyAI mainScript;}
public class ScanNodeProperties:MonoBehaviour{public string headerText;public int nodeType;}
public class StartOfRound:Object{public static StartOfRound Instance;public PlayerControllerB[] allPlayerScripts;public PlayerControllerB localPlayerController;public bool shipHasLanded;}
public class RoundManager:Object{public static RoundManager Instance;public GameObject[] insideAINodes;}
namespace GameNetcodeStuff{
public class PlayerControllerB:MonoBehaviour{
public ulong actualClientId;public bool isPlayerDead,isPlayerControlled=true;public Camera gameplayCamera;public Transform thisPlayerBody;public float lookInput,fearLevel;
void Awake(){thisPlayerBody=transform;gameplayCamera=gameObject.AddComponent<Camera>();}
void Update(){if(StartOfRound.Instance.localPlayerController==this)PlayerLookInput();}
[MethodImpl(MethodImplOptions.NoInlining)]void PlayerLookInput()=>thisPlayerBody.rotation=Quaternion.Euler(0,thisPlayerBody.rotation.eulerAngles.y+lookInput,0);
public void JumpToFearLevel(float targetFearLevel)=>fearLevel=targetFearLevel;
}
}
namespace LethalLib.Modules{
public static class NetworkPrefabs{public static GameObject CreateNetworkPrefab(string name){var g=new GameObject(name);g.SetActive(false);g.AddComponent<Unity.Netcode.NetworkObject>();return g;}}
public static class Levels{public enum LevelTypes{All=-1}}
public static class Enemies{
public enum SpawnType{Default}
public static readonly System.Collections.Generic.List<(EnemyType Type,int Rarity)> Registered=new();
/// <summary>
/// Only records the type and rarity; LethalLib uses the level flags, spawn type and terminal nodes
/// to add the enemy to levels and the bestiary.
/// </summary>
public static void RegisterEnemy(EnemyType enemy,int rarity,Levels.LevelTypes levelFlags,SpawnType spawnType,object infoNode,object infoKeyword)=>Registered.Add((enemy,rarity));
}
}
