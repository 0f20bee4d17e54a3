using Unity.Netcode;
namespace JALRINIA.Sigjak;
// The manager and messaging service bound to, and how to unbind.
sealed class SessionLease {
    internal NetworkManager Session;CustomMessagingManager messages;System.Action unbind;
    internal bool Matches(NetworkManager m,CustomMessagingManager c)=>Session==m&&messages==c;
    internal void Attach(NetworkManager m,CustomMessagingManager c,System.Action u){Session=m;messages=c;unbind=u;}
    // Unbinds once; false when that threw.
    internal bool Clear(){var u=unbind;Session=null;messages=null;unbind=null;try{u?.Invoke();return true;}catch{return false;}}
}
