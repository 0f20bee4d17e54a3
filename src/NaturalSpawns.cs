using Unity.Netcode;
using UnityEngine;
namespace JALRINIA.Sigjak;
// One roll a landing, on the server: chance Weight/(Weight+100) of a Sigjak at an inside AI node.
sealed class NaturalSpawns {
    bool rolled;
    internal void Reset(){rolled=false;}
    internal void Tick(GameObject prefab){
        var round=StartOfRound.Instance;if(!Plugin.SessionIsServer||!round)return;
        if(!round.shipHasLanded){Reset();return;} if(rolled)return;rolled=true;
        var nodes=RoundManager.Instance.insideAINodes;if(Random.Range(0,Plugin.Weight+100)>=Plugin.Weight)return;
        var e=Object.Instantiate(prefab);e.transform.position=nodes[Random.Range(0,nodes.Length)].transform.position;e.SetActive(true);e.GetComponent<NetworkObject>().Spawn();
        Plugin.Log($"SIGJAK_NATURAL_SPAWN at {e.transform.position}");
    }
}
