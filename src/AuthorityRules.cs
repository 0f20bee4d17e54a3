namespace JALRINIA.Sigjak;
static class AuthorityRules {
    // The host AI runs only on a listening server for a spawned enemy.
    internal static bool RunsHostAI(bool listening,bool server,bool spawned)=>listening&&server&&spawned;
}
