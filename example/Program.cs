// The host's part: what the mod loader and the game do.
using UnityEngine;using Unity.Netcode;using JALRINIA.Sigjak;
new GameObject().AddComponent<Plugin>();
NetworkManager.Singleton=new(){IsListening=true,IsServer=true,ConnectedClientsIds=[0,1]};
for(int i=0;i<20;i++)Time.Step();
