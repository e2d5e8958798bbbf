using HarmonyLib;
using UnityEngine;

namespace Parasito;

// Cuando termina la intro de la partida, si el rol Parasito me toco, le digo qué tengo que hacer.
[HarmonyPatch(typeof(IntroCutscene), nameof(IntroCutscene.OnDestroy))]
public static class AvisoDeRolPatch
{
    /// <summary>
    /// Runs when the intro is destroyed, so the popup comes after the role reveal. It shows only
    /// for the local Parasito and only if a HUD exists.
    /// </summary>
    public static void Postfix()
    {
        if (!ParasitoState.LocalEsParasito) return;
        if (DestroyableSingleton<HudManager>.Instance == null) return;

        // Uso el numero del cooldown que mando el host, no el mio: si no, el aviso
        // puede decir 30s cuando la partida esta configurada a 20.
        int cd = ParasitoState.CooldownConfigurado;

        DestroyableSingleton<HudManager>.Instance.ShowPopUp(
            "ERES EL PARASITO\n\n" +
            "Aprieta INFECTAR cerca de un tripulante para meterle el parasito.\n" +
            "Si te echan en una votacion, te traspasas a su cuerpo y sigues jugando.\n\n" +
            $"Solo uno infectado a la vez. Cooldown: {cd}s.");
    }
}
