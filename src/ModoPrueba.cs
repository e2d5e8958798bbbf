using System.Collections;
using AmongUs.GameOptions;
using HarmonyLib;
using Reactor.Networking.Rpc;
using Reactor.Utilities;
using Reactor.Utilities.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Parasito;

// Solo para poder probar el rol sin tener que armar una sala. En el Freeplay del tutorial
// no reparten roles, asi que aca me lo asigno a mi mismo.
[HarmonyPatch(typeof(TutorialManager), nameof(TutorialManager.Awake))]
public static class ModoPruebaPatch
{
    /// <summary>
    /// No host sends AsignarRolRpc in Freeplay, so the cooldown comes from the local config, and it
    /// starts ready.
    /// </summary>
    public static void Postfix()
    {
        if (!ParasitoPlugin.ModoPrueba.Value) return;

        ParasitoState.Reset();
        ParasitoState.CooldownConfigurado = ParasitoPlugin.CooldownSegundos.Value;
        ParasitoState.Cooldown = 0f;

        // Awake can run before LocalPlayer exists, so the assignment waits in a coroutine.
        Coroutines.Start(EsperarYAsignar());
    }

    private static IEnumerator EsperarYAsignar()
    {
        while (PlayerControl.LocalPlayer == null) yield return null;

        // The id is set before RpcSetRole, so LocalEsParasito holds even if setting the role
        // fails.
        ParasitoState.ParasiteId = PlayerControl.LocalPlayer.PlayerId;

        if (RolCustom.Registrado)
        {
            try
            {
                // A failure here is only logged. The test goes on with ParasiteId alone, and the
                // role screen may still show the base role.
                PlayerControl.LocalPlayer.RpcSetRole(RolCustom.Tipo, true);
            }
            catch (System.Exception e)
            {
                Logger<ParasitoPlugin>.Warning($"No pude ponerme el rol en Freeplay: {e.Message}");
            }
        }

        Logger<ParasitoPlugin>.Info($"Modo prueba: Parasito asignado a {PlayerControl.LocalPlayer.PlayerId}");

        while (DestroyableSingleton<HudManager>.Instance == null) yield return null;

        // The popup waits for the HUD, which can appear after LocalPlayer.
        DestroyableSingleton<HudManager>.Instance.ShowPopUp(
            "MODO PRUEBA\n\n" +
            "Eres el PARASITO. El boton INFECTAR sale abajo a la derecha.\n" +
            "En Freeplay no hay a quien infectar, es solo para ver que el rol carga.");
    }
}

// En prueba, cada F9 crea un muñeco al lado mio para tener a quien infectar.
[HarmonyPatch(typeof(HudManager), nameof(HudManager.Update))]
public static class MunecosPatch
{
    // Cuantos muñecos ya cree en esta partida del tutorial.
    internal static int _creados;

    public static void Postfix()
    {
        if (!ParasitoState.EnPrueba) return;

        // GetKeyDown is true only on the frame the key goes down, so one press makes exactly one
        // bot.
        if (!Input.GetKeyDown(KeyCode.F9)) return;

        Crear();
    }

    private static void Crear()
    {
        PlayerControl yo = PlayerControl.LocalPlayer;
        if (yo == null || GameData.Instance == null || DestroyableSingleton<TutorialManager>.Instance == null)
        {
            Log("falta LocalPlayer / GameData / TutorialManager");
            return;
        }

        PlayerControl muneco = null;
        // Donde estoy parando, para encontrar el que revienta.
        string paso = "inicio";

        try
        {
            // Es exactamente lo que hace, en Freeplay, ShowPlayer() del tutorial.
            paso = "prefab";
            var original = DestroyableSingleton<TutorialManager>.Instance.PlayerPrefab;
            if (original == null) { Log("PlayerPrefab es null"); return; }

            paso = "instantiate";
            muneco = Object.Instantiate(original);

            // Tiene que ser un id libre de verdad, y no el ultimo que entro: el array es fijo
            // en 127 ids y termina el juego si pido uno que no esta libre.
            paso = "id";
            sbyte id = GameData.Instance.GetAvailableId();
            // A negative id means none is free. The instance is destroyed before returning so no
            // unregistered player is left behind.
            if (id < 0) { Log("no quedan ids libres"); Object.Destroy(muneco.gameObject); return; }
            muneco.PlayerId = (byte)id;

            paso = "clientdata";
            var datosMios = AmongUsClient.Instance.GetClientFromCharacter(yo);

            // Cada muñeco tiene sus propios datos de cliente, con un id que no choca con nadie.
            // El constructor ya me lo pide: el nombre lo tengo que pasar yo explicito.
            // Le robo los datos de plataforma al mio y listo.
            var datosFalsos = new InnerNet.ClientData(
                -100 - _creados,
                "Bot " + (_creados + 1),
                datosMios != null ? datosMios.PlatformData : null,
                1u, "", "");

            // The fake client data points back at the bot, the same way a real client points at
            // its character. Bot 1 gets client id -100, bot 3 gets -102.
            datosFalsos.Character = muneco;

            paso = "addplayer";
            GameData.Instance.AddPlayer(muneco, datosFalsos);

            paso = "spawn";
            AmongUsClient.Instance.Spawn(muneco, -2, InnerNet.SpawnFlags.None);

            paso = "posicion";
            // Each bot is placed further right than the last. The first is 0.6 units right, the
            // third 1.6.
            muneco.transform.position = yo.transform.position + new Vector3(0.6f + _creados * 0.5f, 0f, 0f);

            // Si no, la NetworkTransform lo replica a su lado y lo manda de vuelta a donde estaba.
            muneco.NetTransform.enabled = false;

            paso = "apariencia";
            muneco.SetName("Bot " + (_creados + 1));
            // Colors cycle through 12 ids: bot 1 gets color 1, bot 12 gets color 0.
            muneco.SetColor((_creados + 1) % 12);

            // Tiene que ser tripulante para estar en la lista de infectables.
            paso = "rol";
            DestroyableSingleton<RoleManager>.Instance.SetRole(muneco, RoleTypes.Crewmate);

            // The counter moves only after every step succeeds, so a failed attempt reuses the
            // same name and client id.
            _creados++;
            Log($"muñeco {_creados} creado (id {muneco.PlayerId})");

            // El mensajito del centro de la pantalla. El popup grande se traba si uno le
            // aprieta boton seguido, y no siempre se puede leer.
            if (DestroyableSingleton<HudManager>.Instance != null)
                DestroyableSingleton<HudManager>.Instance.Notifier.AddDisconnectMessage(
                    $"Muñeco {_creados} listo. Acercate y aprieta INFECTAR.");
        }
        catch (System.Exception e)
        {
            Log($"reventó en el paso '{paso}': {e}");
            // A half-built bot is destroyed, but anything already added to GameData or spawned
            // stays there.
            if (muneco != null) Object.Destroy(muneco.gameObject);
        }
    }

    private static void Log(string msg) => Logger<ParasitoPlugin>.Info($"[munecos] {msg}");

    internal static void Reiniciar() => _creados = 0;
}

// Cuando vuelvo a empezar, que la proxima vez los muñecos arranquen desde Bot 1.
[HarmonyPatch(typeof(TutorialManager), nameof(TutorialManager.OnDestroy))]
public static class MunecosResetPatch
{
    public static void Postfix() => MunecosPatch.Reiniciar();
}
