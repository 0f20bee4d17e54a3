// Stand-in for the Unity engine. Rotations are Euler angles turning vectors by yaw; parents' are ignored.
// An AssetBundle's assets are blank GameObjects with a unit box collider and a renderer.
using System.Collections.Generic;using System.Linq;using static System.Reflection.BindingFlags;using static System.MathF;
namespace UnityEngine{
public enum HideFlags{DontUnloadUnusedAsset=32}
public class Object{
public string name;public HideFlags hideFlags;bool destroyed;internal static List<Component> Live=[];
public static implicit operator bool(Object o)=>o is not null&&!o.destroyed;
public static T[] FindObjectsOfType<T>()=>[..Live.Where(c=>c).OfType<T>()];
public static void Destroy(Object o){
 // Destruction here is immediate; Unity defers Destroy to the end of the frame.
 if(o is GameObject g)g.components.ForEach(Destroy);else(o as Component).Send("OnDestroy");
 o.destroyed=true;}
// Copies the hierarchy; fields that referred into the original refer into the copy.
public static T Instantiate<T>(T original,Transform parent=null) where T:Object{
 var map=new Dictionary<object,object>();var copy=Copy(original as GameObject,map);
 foreach(var c in map.Values.OfType<Component>().ToArray())for(var t=c.GetType();t!=typeof(Component);t=t.BaseType)
  foreach(var f in t.GetFields(Instance|Public|NonPublic|DeclaredOnly))if(map.TryGetValue(f.GetValue(c)??map,out var n))f.SetValue(c,n);
 if(parent)copy.transform.SetParent(parent,false);
 return copy as T;}
static GameObject Copy(GameObject g,Dictionary<object,object> map){
 var n=new GameObject(g.name){layer=g.layer,activeSelf=g.activeSelf};map[g]=n;map[g.transform]=n.transform;n.transform.localPosition=g.transform.localPosition;n.transform.rotation=g.transform.rotation;
 foreach(var c in g.components)if(c is not Transform)map[c]=n.Add((Component)c.MemberwiseClone());
 foreach(var t in g.transform.children)Copy(t.gameObject,map).transform.SetParent(n.transform,false);
 return n;}
}
public class GameObject:Object{
public int layer;public bool activeSelf=true;public readonly Transform transform;internal List<Component> components=[];
public GameObject(string name=null){this.name=name;transform=Add(new Transform());}
public bool activeInHierarchy=>activeSelf&&(!transform.parent||transform.parent.gameObject.activeInHierarchy);
public void SetActive(bool value)=>activeSelf=value;
internal T Add<T>(T c) where T:Component{c.gameObject=this;components.Add(c);Live.Add(c);return c;}
/// <summary>
/// Awake is sent even when the object is inactive; Unity waits until the object is first activated.
/// </summary>
public T AddComponent<T>() where T:Component,new(){var c=Add(new T());c.Send("Awake");return c;}
public T GetComponent<T>()=>components.OfType<T>().FirstOrDefault();
public T[] GetComponentsInChildren<T>(bool includeInactive=false)=>includeInactive||activeInHierarchy?[..components.OfType<T>(),..transform.children.SelectMany(t=>t.gameObject.GetComponentsInChildren<T>(includeInactive))]:[];
}
public class Component:Object{
public GameObject gameObject;public Transform transform=>gameObject.transform;
internal void Send(string message)=>GetType().GetMethod(message,Instance|Public|NonPublic,[])?.Invoke(this,null);
}
public class Behaviour:Component{public bool enabled=true;}
public class MonoBehaviour:Behaviour{}
public class Transform:Component{
public Transform parent;internal List<Transform> children=[];public Vector3 localPosition;public Quaternion rotation;
public Vector3 position{get=>parent?parent.position+localPosition:localPosition;set=>localPosition=parent?value-parent.position:value;}
public Quaternion localRotation{get=>rotation;set=>rotation=value;}
public Vector3 forward=>rotation*new Vector3(0,0,1);
/// <summary>
/// worldPositionStays is ignored, so the local position is kept, and a null parent throws. Unity
/// keeps the world position when the flag is true and accepts null.
/// </summary>
public void SetParent(Transform p,bool worldPositionStays){parent?.children.Remove(this);parent=p;p.children.Add(this);}
}
public struct Vector3(float x,float y,float z){
public float x=x,y=y,z=z;public static Vector3 zero=>default;public static Vector3 up=>new(0,1,0);
public static Vector3 operator+(Vector3 a,Vector3 b)=>new(a.x+b.x,a.y+b.y,a.z+b.z);
public static Vector3 operator-(Vector3 a,Vector3 b)=>a+b*-1;
public static Vector3 operator*(Vector3 a,float f)=>new(a.x*f,a.y*f,a.z*f);
public static Vector3 operator/(Vector3 a,float f)=>a*(1/f);
public float magnitude=>Sqrt(x*x+y*y+z*z);
public static float Distance(Vector3 a,Vector3 b)=>(a-b).magnitude;
public static float Angle(Vector3 a,Vector3 b)=>Acos(Mathf.Clamp((a.x*b.x+a.y*b.y+a.z*b.z)/a.magnitude/b.magnitude,-1,1))*Mathf.Rad2Deg;
public override string ToString()=>$"({x:F1}, {y:F1}, {z:F1})";
}
public struct Quaternion{
public Vector3 eulerAngles;public static Quaternion identity=>default;
public static Quaternion Euler(float x,float y,float z)=>new(){eulerAngles=new(x,y,z)};
public static Vector3 operator*(Quaternion q,Vector3 v){float w=q.eulerAngles.y/Mathf.Rad2Deg;return new(v.x*Cos(w)+v.z*Sin(w),v.y,v.z*Cos(w)-v.x*Sin(w));}
}
public static class Mathf{
public const float Rad2Deg=57.29578f;
public static T Clamp<T>(T v,T min,T max) where T:System.Numerics.INumber<T> =>T.Clamp(v,min,max);
public static bool Approximately(float a,float b)=>Abs(a-b)<1e-5f;
public static float DeltaAngle(float a,float b)=>((b-a)%360+540)%360-180;
public static float MoveTowardsAngle(float a,float b,float max)=>a+Clamp(DeltaAngle(a,b),-max,max);
}
public static class Time{
public static float time,deltaTime;
// One frame: advances the clock and updates every live, enabled behaviour.
public static void Step(float dt=.05f){deltaTime=dt;time+=dt;foreach(var c in Object.Live.ToArray())if(c&&c is Behaviour b&&b.enabled&&b.gameObject.activeInHierarchy)b.Send("Update");}
}
public static class Random{public static int Range(int min,int max)=>System.Random.Shared.Next(min,max);}
public class ScriptableObject:Object{public static T CreateInstance<T>() where T:new()=>new();}
public class AnimationCurve{public static AnimationCurve Constant(float timeStart,float timeEnd,float value)=>new();}
public class Collider:Component{public bool isTrigger;}
public class BoxCollider:Collider{public Vector3 size=new(1,1,1);}
public class CapsuleCollider:Collider{public float height,radius;public Vector3 center;}
public class MeshRenderer:Component{}
public class SkinnedMeshRenderer:Component{}
public class Camera:Behaviour{}
public class AssetBundle:Object{
public static AssetBundle LoadFromFile(string path)=>System.IO.File.Exists(path)?new():null;
public T LoadAsset<T>(string name) where T:Object{var g=new GameObject(name);g.AddComponent<BoxCollider>();g.AddComponent<MeshRenderer>();return g as T;}
}
}
namespace UnityEngine.AI{
// Moves straight to its destination; no navmesh.
public class NavMeshAgent:Behaviour{
public float height,radius,baseOffset,speed,acceleration,angularSpeed;public bool updateRotation,isStopped;public Vector3 destination;
public void SetDestination(Vector3 target)=>destination=target;
/// <summary>
/// Acceleration and angular speed are ignored and the transform is never turned; Unity's agent
/// rotates it while updateRotation is true.
/// </summary>
void Update(){var d=destination-transform.position;if(!isStopped)transform.position+=d.magnitude>speed*Time.deltaTime?d*(speed*Time.deltaTime/d.magnitude):d;}
}
}
