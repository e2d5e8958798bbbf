using HarmonyLib;
using UnityEngine;

namespace Parasito;

// El estado del partido actual. El host me lo manda cada ronda por RPC.
public static class ParasitoState
{
    /// <summary>
    /// 255 is the "no player" value. Every id check compares against this constant, and Reset
    /// returns both ids to it.
    /// </summary>
    public const byte Nadie = 255;

    /// <summary>
    /// Needs both the config switch and a live TutorialManager, so test mode never applies in a
    /// real lobby.
    /// </summary>
    public static bool EnPrueba =>
        ParasitoPlugin.ModoPrueba.Value && DestroyableSingleton<TutorialManager>.InstanceExists;

    public static byte ParasiteId = Nadie;
    public static byte InfectedId = Nadie;    // el tripulante que tengo infectado
    public static float Cooldown;             // cuanto falta para poder infectar otra vez
    /// <summary>
    /// Stays at 30 until the host's AsignarRolRpc arrives. Reset leaves it unchanged.
    /// </summary>
    public static int CooldownConfigurado = 30;
    public static bool YaSeTraspaso;          // ya use mi traspaso; lo hago solo una vez

    public static void Reset()
    {
        ParasiteId = Nadie;
        InfectedId = Nadie;
        Cooldown = 0f;
        YaSeTraspaso = false;
    }

    /// <summary>
    /// Returns null for Nadie, when GameData is missing, or when the id belongs to no listed
    /// player.
    /// </summary>
    public static PlayerControl Buscar(byte id)
    {
        if (id == Nadie || GameData.Instance == null) return null;

        foreach (NetworkedPlayerInfo info in GameData.Instance.AllPlayers)
            if (info != null && info.PlayerId == id) return info.Object;

        return null;
    }

    public static PlayerControl Parasito => Buscar(ParasiteId);
    public static PlayerControl Infectado => Buscar(InfectedId);

    public static bool HayRol => ParasiteId != Nadie;
    /// <summary>
    /// An id that points to a dead or missing player counts as no infected player, which lets the
    /// Parasito infect again.
    /// </summary>
    public static bool HayInfectado => InfectedId != Nadie && Infectado != null && !Infectado.Data.IsDead;
    public static bool LocalEsParasito =>
        PlayerControl.LocalPlayer != null && PlayerControl.LocalPlayer.PlayerId == ParasiteId;

    // El poder solo sirve mientras los vivos que no son impostores sean mas del doble de los impostores.
    public static bool RolUtilizable()
    {
        if (EnPrueba) return true;
        if (GameData.Instance == null) return false;

        int vivos = 0, impostores = 0;

        foreach (NetworkedPlayerInfo p in GameData.Instance.AllPlayers)
        {
            if (p == null || p.Disconnected || p.IsDead) continue;

            if (p.Role != null && p.Role.IsImpostor) impostores++;
            else vivos++;
        }

        // With 1 impostor and 3 others this is true; with 2 and 4 it is false. With no impostors
        // it is always false.
        return impostores > 0 && vivos > impostores * 2;
    }

    public static bool PuedeInfectar()
    {
        if (!HayRol) return false;

        // Ya use mi traspaso: desde aca en mas soy un tripulante comun.
        if (YaSeTraspaso) return false;

        if (Cooldown > 0f) return false;

        // Solo puedo tener uno infectado a la vez.
        if (HayInfectado && !EnPrueba) return false;
        if (!RolUtilizable()) return false;

        PlayerControl local = PlayerControl.LocalPlayer;

        return local != null && local.PlayerId == ParasiteId && !local.Data.IsDead;
    }
}

// Al terminar la partida no queda nada del Parasito para la siguiente.
[HarmonyPatch(typeof(AmongUsClient), nameof(AmongUsClient.OnGameEnd))]
public static class GameEndPatch
{
    public static void Postfix() => ParasitoState.Reset();
}
