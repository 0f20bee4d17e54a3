// Stand-in for the BepInEx mod loader, and HarmonyX's UnpatchSelf that Lib.Harmony lacks.
using System.Collections.Generic;using System.IO;using System.Linq;using System.Reflection;using static System.Globalization.CultureInfo;
namespace BepInEx{
public class BepInPlugin(string GUID,string Name,string Version):System.Attribute{public string GUID=GUID;}
public class BepInDependency(string DependencyGUID):System.Attribute{}
public class BaseUnityPlugin:UnityEngine.MonoBehaviour{
public Configuration.ConfigFile Config;public Logging.ManualLogSource Logger;public Assembly Info;
protected BaseUnityPlugin(){var p=GetType().GetCustomAttribute<BepInPlugin>();Info=GetType().Assembly;Logger=new(p.GUID);Config=new(System.AppContext.BaseDirectory+"BepInEx/config/"+p.GUID+".cfg");}
}
}
namespace BepInEx.Configuration{
public class ConfigEntry<T>{public T Value;public override string ToString()=>System.Convert.ToString(Value,InvariantCulture);}
// Bind reads "Section.Key = Value" lines; Save writes the bound entries back.
public class ConfigFile(string path){
readonly Dictionary<string,object> entries=[];readonly Dictionary<string,string> stored=File.Exists(path)?File.ReadLines(path).Select(l=>l.Split('=')).Where(l=>l.Length>1).DistinctBy(l=>l[0].Trim()).ToDictionary(l=>l[0].Trim(),l=>l[1].Trim()):[];
/// <summary>
/// The description is ignored here, while BepInEx writes it into the file as a ## comment above the
/// entry.
/// </summary>
public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description=null){var k=section+"."+key;var c=new ConfigEntry<T>{Value=stored.TryGetValue(k,out var s)?(T)System.Convert.ChangeType(s,typeof(T),InvariantCulture):defaultValue};entries[k]=c;return c;}
public void Save(){Directory.CreateDirectory(Path.GetDirectoryName(path));File.WriteAllLines(path,entries.Select(e=>e.Key+" = "+e.Value));}
}
}
namespace BepInEx.Logging{
public class ManualLogSource(string name){public void LogInfo(object data)=>System.Console.WriteLine($"[Info :{name}] {data}");public void LogError(object data)=>System.Console.WriteLine($"[Error:{name}] {data}");}
}
namespace HarmonyLib{public static class HarmonyXExtensions{public static void UnpatchSelf(this Harmony harmony)=>harmony.UnpatchAll(harmony.Id);}}
