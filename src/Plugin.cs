using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Reactor;
using Reactor.Networking;
using Reactor.Networking.Attributes;

namespace Parasito;

// Mismo mod en todos los que quieran jugar, si no unos pueden infectar y otros no.
[BepInAutoPlugin("cl.zallanor.parasito", "Parasito", "0.1.0")]
[BepInProcess("Among Us.exe")]
[BepInDependency(ReactorPlugin.Id)]
[ReactorModFlags(ModFlags.RequireOnAllClients)]
public partial class ParasitoPlugin : BasePlugin
{
    /// <summary>
    /// These are null until Load binds them, so patches that read them must run after Load.
    /// </summary>
    public static ConfigEntry<int> CooldownSegundos { get; private set; }
    public static ConfigEntry<bool> Habilitado { get; private set; }
    public static ConfigEntry<bool> ModoPrueba { get; private set; }

    /// <summary>
    /// The Harmony id is the plugin Id from BepInAutoPlugin.
    /// </summary>
    public Harmony Harmony { get; } = new Harmony(Id);

    public override void Load()
    {
        // Only the host's value decides whether the role is handed out; other clients still
        // register it.
        Habilitado = Config.Bind("Parasito", "Habilitado", true,
            "Activa el rol Parasito. Solo importa en la maquina del host.");

        // El host es el que manda el cooldown, y si en su maquina dice 20 y en la
        // nuestra dice 30, vale el 20 del host.
        CooldownSegundos = Config.Bind(
            "Parasito",
            "CooldownSegundos",
            30,
            "Cooldown para infectar: 20, 30 o 40. Lo define el host de la sala.");

        ModoPrueba = Config.Bind("Parasito", "ModoPrueba", false,
            "Solo para probar: en Freeplay te asigna el Parasito a ti mismo y activa el boton sin importar cuanta gente haya. Apagalo para jugar en serio.");

        // Patches are applied only after every config entry is bound, because patched methods read
        // these entries.
        Harmony.PatchAll();
    }
}
