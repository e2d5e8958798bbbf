using System.Collections.Generic;
using AmongUs.GameOptions;
using HarmonyLib;
using Hazel;
using Reactor.Networking.Attributes;
using Reactor.Networking.Rpc;
using Reactor.Utilities;
using UnityEngine;

namespace Parasito;

[HarmonyPatch(typeof(RoleManager), nameof(RoleManager.SelectRoles))]
public static class SelectRolesPatch
{
    /// <summary>
    /// Runs on every client; Reset clears the last round before the host's AsignarRolRpc arrives.
    /// </summary>
    public static void Postfix()
    {
        ParasitoState.Reset();

        // Los de reparto los define el host y se los manda a todos.
        if (!AmongUsClient.Instance.AmHost) return;
        if (!ParasitoPlugin.Habilitado.Value) return;

        RolCustom.AsegurarOpciones();

        // Kept within 5 to 120 seconds: 3 becomes 5 and 200 becomes 120.
        int seconds = Mathf.Clamp(ParasitoPlugin.CooldownSegundos.Value, 5, 120);

        // Tiene que ser impostor, si no no puede ser el Parasito.
        var impostores = new List<PlayerControl>();

        // Si ya se sorteo una vez (por ejemplo reparten otra vez en la misma partida) no me
        // cambio a otro: asi sigo siendo el mismo.
        PlayerControl yaTenido = BuscarQuienLoTiene();
        // An existing holder is re-announced with the current cooldown instead of drawing someone
        // new.
        if (yaTenido != null)
        {
            var data = new AsignarRolRpc.Data(yaTenido.PlayerId, seconds);
            Rpc<AsignarRolRpc>.Instance.Send(yaTenido, data, true);
            return;
        }

        // Con el rol propio registrado, respeto lo que diga la sala.
        if (RolCustom.Registrado)
        {
            var roleOptions = GameOptionsManager.Instance?.CurrentGameOptions?.RoleOptions;
            if (roleOptions == null) return;

            // Si lo tienen apagado en las opciones del juego, no sale.
            if (roleOptions.GetNumPerGame(RolCustom.Tipo) <= 0) return;
            // Either a count or a chance of zero keeps the role out of this round.
            if (roleOptions.GetChancePerGame(RolCustom.Tipo) <= 0) return;
        }

        foreach (NetworkedPlayerInfo info in GameData.Instance.AllPlayers)
        {
            if (info == null || info.Disconnected || info.Object == null) continue;

            if (info.Role != null && info.Role.IsImpostor)
                impostores.Add(info.Object);
        }

        if (impostores.Count == 0) return;

        // The maximum of the integer Random.Range is exclusive, so every index from 0 to Count-1
        // can be picked.
        PlayerControl elegido = impostores[Random.Range(0, impostores.Count)];

        // The game role is set before the Parasito id is announced. Without a registered role, the
        // chosen player stays a plain Impostor.
        if (RolCustom.Registrado)
            elegido.RpcSetRole(RolCustom.Tipo, true);

        var d = new AsignarRolRpc.Data(elegido.PlayerId, seconds);
        Rpc<AsignarRolRpc>.Instance.Send(elegido, d, true);
    }

    // Busca si alguien ya tiene el rol Parasito.
    private static PlayerControl BuscarQuienLoTiene()
    {
        if (!RolCustom.Registrado || GameData.Instance == null) return null;

        foreach (NetworkedPlayerInfo info in GameData.Instance.AllPlayers)
        {
            if (info == null || info.Disconnected || info.Object == null) continue;
            if (info.Role != null && info.Role.Role == RolCustom.Tipo)
                return info.Object;
        }

        return null;
    }
}

// El host le dice a todos quien es el Parasito y con que cooldown se juega.
[RegisterCustomRpc(0)]
public class AsignarRolRpc : PlayerCustomRpc<ParasitoPlugin, AsignarRolRpc.Data>
{
    public AsignarRolRpc(ParasitoPlugin plugin, uint id) : base(plugin, id) { }

    /// <summary>
    /// On the wire this is one byte followed by an Int32; Read must use the same order.
    /// </summary>
    public readonly record struct Data(byte ParasiteId, int Cooldown);

    public override void Write(MessageWriter writer, Data data)
    {
        writer.Write(data.ParasiteId);
        writer.Write(data.Cooldown);
    }

    public override Data Read(MessageReader reader) => new(reader.ReadByte(), reader.ReadInt32());

    public override void Handle(PlayerControl innerNetObject, Data data)
    {
        ParasitoState.ParasiteId = data.ParasiteId;
        ParasitoState.CooldownConfigurado = data.Cooldown;
    }
}
