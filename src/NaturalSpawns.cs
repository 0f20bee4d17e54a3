using UnityEngine;
namespace JALRINIA.Sigjak;
sealed class NaturalSpawns {
    internal void Reset(){}
    internal void Tick(GameObject prefab){}
}
