/*
 * Adds an INFECTAR button cloned from the kill button when the HUD starts. On every HUD update it
 * refreshes the button's visibility, nearest target, enabled state and cooldown. A click sends
 * InfectarRpc with that target's id. Each client that handles the RPC records the infected player
 * and restarts the cooldown. A FixedUpdate postfix then counts that cooldown down, and all of this
 * state lives in ParasitoState.
 */
using HarmonyLib;
using Hazel;
using Reactor.Networking.Attributes;
using Reactor.Networking.Rpc;
using UnityEngine;
using UnityEngine.UI;

namespace Parasito;

// El boton INFECTAR: una copia del boton de matar, puesta un poco mas arriba.
[HarmonyPatch(typeof(HudManager))]
public static class BotonInfectar
{
    /// <summary>
    /// When this is null, or destroyed under Unity's equality, CrearBoton makes a new copy;
    /// otherwise creation is skipped.
    /// </summary>
    private static KillButton _boton;
    /// <summary>
    /// Rewritten on each update by BuscarObjetivo; Infectar sends whoever it holds at click time.
    /// </summary>
    private static PlayerControl _objetivo;

    /// <summary>
    /// Search radius in BuscarObjetivo, taken from the game's kill distance option.
    /// </summary>
    private static float Alcance => GameManager.Instance.LogicOptions.GetKillDistance();

    [HarmonyPatch(nameof(HudManager.Start))]
    [HarmonyPostfix]
    public static void CrearBoton(HudManager __instance)
    {
        if (_boton != null) return;

        _boton = Object.Instantiate(__instance.KillButton, __instance.KillButton.transform.parent);
        _boton.name = "ParasitoInfectarButton";
        _boton.transform.localPosition = __instance.KillButton.transform.localPosition + new Vector3(0f, 1f, 0f);
        _boton.buttonLabelText.text = "INFECTAR";
        _boton.SetCoolDown(0f, 1f);

        // Le saco lo que hacia el boton de matar y le pongo lo mio.
        PassiveButton pasivo = _boton.GetComponent<PassiveButton>();
        // Swapping in a new event drops the listeners copied from the kill button, so a click runs
        // only Infectar.
        pasivo.OnClick = new Button.ButtonClickedEvent();
        pasivo.OnClick.AddListener((System.Action)Infectar);

        _boton.gameObject.SetActive(false);
    }

    [HarmonyPatch(nameof(HudManager.Update))]
    [HarmonyPostfix]
    public static void ActualizarBoton(HudManager __instance)
    {
        if (_boton == null) return;

        // Shown only to a living local Parasito that has not yet transferred, and never during a
        // meeting or exile scene.
        bool visible = ParasitoState.HayRol && ParasitoState.LocalEsParasito && !ParasitoState.YaSeTraspaso
            && PlayerControl.LocalPlayer != null && !PlayerControl.LocalPlayer.Data.IsDead
            && MeetingHud.Instance == null && !ExileController.Instance;

        _boton.gameObject.SetActive(visible);
        if (!visible) return;

        _objetivo = BuscarObjetivo();
        bool activo = ParasitoState.PuedeInfectar() && _objetivo != null;

        // Enabled first, then disabled when inactive, so the button still shows and tracks a
        // target but cannot be used.
        _boton.SetEnabled();
        if (!activo) _boton.SetDisabled();

        _boton.SetTarget(_objetivo);

        // For example, with Cooldown 12.5 and 30 configured it gets (12.5, 30); at 0 it gets (0,
        // 30).
        if (ParasitoState.Cooldown > 0f)
            _boton.SetCoolDown(ParasitoState.Cooldown, ParasitoState.CooldownConfigurado);
        else
            _boton.SetCoolDown(0f, ParasitoState.CooldownConfigurado);

        // SIN USO appears once living non-impostors are no longer more than twice the impostors.
        _boton.buttonLabelText.text = ParasitoState.RolUtilizable() ? "INFECTAR" : "SIN USO";
    }

    // El tripulante vivo mas cercano que este al alcance y sin paredes de por medio.
    private static PlayerControl BuscarObjetivo()
    {
        PlayerControl yo = PlayerControl.LocalPlayer;
        if (yo == null || GameData.Instance == null) return null;

        PlayerControl mejor = null;
        // The limit shrinks to each accepted distance. With range 1.8 and players at 1.5 then 1.2,
        // the 1.2 player wins; a later one at 1.5 is skipped.
        float distancia = Alcance;

        foreach (NetworkedPlayerInfo info in GameData.Instance.AllPlayers)
        {
            if (info == null || info.Disconnected || info.IsDead || info.Object == null) continue;
            if (info.PlayerId == yo.PlayerId) continue;

            // A los impostores no se los infecta.
            if (info.Role != null && info.Role.IsImpostor) continue;

            PlayerControl otro = info.Object;
            float d = Vector2.Distance(yo.GetTruePosition(), otro.GetTruePosition());
            if (d > distancia) continue;
            // The wall check runs only for players already within range.
            if (PhysicsHelpers.AnythingBetween(yo.GetTruePosition(), otro.GetTruePosition(), Constants.ShipAndAllObjectsMask, false)) continue;

            mejor = otro;
            distancia = d;
        }

        return mejor;
    }

    private static void Infectar()
    {
        // Re-checked because state may change between the last update and the click.
        if (!ParasitoState.PuedeInfectar() || _objetivo == null) return;

        Rpc<InfectarRpc>.Instance.Send(PlayerControl.LocalPlayer, _objetivo.PlayerId, true);
    }
}

// Los RPC que solo llevan el id de un jugador.
public abstract class RpcDeJugador : PlayerCustomRpc<ParasitoPlugin, byte>
{
    protected RpcDeJugador(ParasitoPlugin plugin, uint id) : base(plugin, id) { }

    public override void Write(MessageWriter writer, byte jugador) => writer.Write(jugador);
    public override byte Read(MessageReader reader) => reader.ReadByte();
}

// El Parasito le dice a todos a quien infecto, y arranca su cooldown.
[RegisterCustomRpc(1)]
public class InfectarRpc : RpcDeJugador
{
    public InfectarRpc(ParasitoPlugin plugin, uint id) : base(plugin, id) { }

    public override void Handle(PlayerControl innerNetObject, byte objetivo)
    {
        ParasitoState.InfectedId = objetivo;
        ParasitoState.Cooldown = ParasitoState.CooldownConfigurado;
    }
}

// El cooldown baja solo en mi maquina, y no durante las reuniones.
[HarmonyPatch(typeof(PlayerControl), nameof(PlayerControl.FixedUpdate))]
public static class CooldownTickPatch
{
    public static void Postfix(PlayerControl __instance)
    {
        // Only the local player's FixedUpdate ticks, so the cooldown drops once per fixed step
        // rather than once per player.
        if (__instance != PlayerControl.LocalPlayer) return;
        if (!ParasitoState.HayRol) return;
        if (MeetingHud.Instance != null) return;
        if (ParasitoState.Cooldown <= 0f) return;

        ParasitoState.Cooldown -= Time.fixedDeltaTime;
        // Clamped so the Cooldown > 0 checks elsewhere turn false exactly at zero.
        if (ParasitoState.Cooldown < 0f) ParasitoState.Cooldown = 0f;
    }
}
