using UnityEngine;
namespace JALRINIA.Sigjak;
static class ScanSetup {
    // A scanner trigger on layer 22; node type 1 is an enemy.
    internal static void Add(GameObject prefab,float height){
        var n=new GameObject("ScanNode");n.transform.SetParent(prefab.transform,false);n.transform.localPosition=Vector3.up*height/2f;n.layer=22;
        n.AddComponent<BoxCollider>().isTrigger=true;var s=n.AddComponent<ScanNodeProperties>();s.headerText="Sigjak";s.nodeType=1;
    }
}
