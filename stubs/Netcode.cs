// Stand-in for Unity Netcode and Unity.Collections: sends are recorded; Deliver hands bytes in.
using System.Collections.Generic;using System.IO;using System.Runtime.InteropServices;using Unity.Collections;using UnityEngine;
namespace Unity.Collections{public enum Allocator{Temp}}
namespace Unity.Netcode{
public enum NetworkDelivery{UnreliableSequenced,ReliableSequenced}
public class NetworkManager:Object{
public static NetworkManager Singleton;public const ulong ServerClientId=0;
public bool IsListening,IsServer;public ulong LocalClientId;public List<ulong> ConnectedClientsIds=[0];public CustomMessagingManager CustomMessagingManager=new();
public void Shutdown(){IsListening=false;CustomMessagingManager.disposed=true;}
}
public record Message(string Channel,ulong Client,byte[] Bytes,NetworkDelivery Delivery);
public class CustomMessagingManager{
internal bool disposed;readonly Dictionary<string,System.Action<ulong,FastBufferReader>> handlers=[];public readonly List<Message> Sent=[];
public void RegisterNamedMessageHandler(string name,System.Action<ulong,FastBufferReader> handler)=>handlers[name]=handler;
public void UnregisterNamedMessageHandler(string name){if(disposed)throw new System.ObjectDisposedException(name);handlers.Remove(name);}
public void SendNamedMessage(string name,ulong clientId,FastBufferWriter writer,NetworkDelivery delivery)=>Sent.Add(new(name,clientId,writer.ToArray(),delivery));
public void Deliver(string name,ulong sender,byte[] bytes)=>handlers[name](sender,new(bytes));
}
public class FastBufferWriter(int size,Allocator allocator):MemoryStream{
public void WriteValueSafe<T>(in T value) where T:unmanaged=>Write(MemoryMarshal.AsBytes(new System.ReadOnlySpan<T>(in value)));
}
public class FastBufferReader(byte[] bytes):MemoryStream(bytes){
public void ReadValueSafe<T>(out T value) where T:unmanaged{value=default;ReadExactly(MemoryMarshal.AsBytes(new System.Span<T>(ref value)));}
}
public class NetworkObject:MonoBehaviour{
static ulong next;public ulong NetworkObjectId;public bool IsSpawned;
/// <summary>
/// A preset id is kept, so host and client copies can share one; in real Netcode the server assigns
/// ids, and Spawn throws on a client.
/// </summary>
public void Spawn(){NetworkObjectId=NetworkObjectId>0?NetworkObjectId:++next;IsSpawned=true;foreach(var b in gameObject.GetComponentsInChildren<NetworkBehaviour>())b.OnNetworkSpawn();}
void OnDestroy(){if(IsSpawned)foreach(var b in gameObject.GetComponentsInChildren<NetworkBehaviour>())b.OnNetworkDespawn();IsSpawned=false;}
}
public class NetworkBehaviour:MonoBehaviour{
public NetworkObject NetworkObject=>gameObject.GetComponent<NetworkObject>();public ulong NetworkObjectId=>NetworkObject.NetworkObjectId;
public virtual void OnNetworkSpawn(){}public virtual void OnNetworkDespawn(){}
}
}
