using HarmonyLib;
using Reactor.Networking.Attributes;
using Reactor.Networking.Rpc;
using Reactor.Utilities;
using Reactor.Utilities.Extensions;
using UnityEngine;

namespace Parasito;

// El traspaso: si echan al Parasito y su infectado sigue vivo, intercambian la ropa,
// el infectado es el que sale echado y el Parasito queda en su lugar.
[HarmonyPatch(typeof(PlayerControl), nameof(PlayerControl.Exiled))]
public static class ExiledPatch
{
    /// <summary>
    /// Returning false skips the original Exiled for the Parasito, who stays in the game.
    /// </summary>
    public static bool Prefix(PlayerControl __instance)
    {
        if (__instance == null) return true;
        if (!ParasitoState.HayRol || ParasitoState.YaSeTraspaso) return true;

        // Solo el del traspaso, y solo si su cuerpo todavia existe y esta vivo.
        if (__instance.PlayerId != ParasitoState.ParasiteId) return true;

        PlayerControl objetivo = ParasitoState.Infectado;
        if (objetivo == null || objetivo.Data == null || objetivo.Data.IsDead) return true;

        // The flag is set before objetivo.Exiled() runs, so the nested call goes straight to the
        // original method.
        ParasitoState.YaSeTraspaso = true;

        PlayerControl yo = __instance;

        // Mi apariencia actual y la del suyo, antes de tocar nada.
        var miTraje = Clonar(yo.Data.Outfits[PlayerOutfitType.Default]);
        var suTraje = Clonar(objetivo.Data.Outfits[PlayerOutfitType.Default]);
        // The position is taken before objetivo is exiled, while the body is still in place.
        Vector3 suPosicion = objetivo.transform.position;

        // En esta maquina: cambio la ropa de los dos.
        yo.RawSetOutfit(suTraje, PlayerOutfitType.Default);
        objetivo.RawSetOutfit(miTraje, PlayerOutfitType.Default);

        // El host guarda el cambio en los datos de los jugadores y avisa a los demas.
        if (AmongUsClient.Instance.AmHost)
        {
            yo.Data.SetOutfit(PlayerOutfitType.Default, suTraje);
            objetivo.Data.SetOutfit(PlayerOutfitType.Default, miTraje);

            Rpc<TraspasoRpc>.Instance.Send(yo, yo.PlayerId, true);
        }

        // El infectado, ya con mi ropa, es el que sale echado.
        objetivo.Exiled();

        // Only the Parasito's own client moves him; RpcSnapTo sends the new position to the
        // others.
        if (PlayerControl.LocalPlayer != null && PlayerControl.LocalPlayer.PlayerId == yo.PlayerId)
            yo.NetTransform.RpcSnapTo(suPosicion);

        // Cleared after the exile, since objetivo is no longer in play.
        ParasitoState.InfectedId = ParasitoState.Nadie;   // ya no lo controlo
        ParasitoState.Cooldown = 0f;
        return false;
    }

    /// <summary>
    /// Copies only the fields listed here into a new outfit object.
    /// </summary>
    private static NetworkedPlayerInfo.PlayerOutfit Clonar(NetworkedPlayerInfo.PlayerOutfit o) =>
        new NetworkedPlayerInfo.PlayerOutfit
        {
            PlayerName = o.PlayerName,
            ColorId = o.ColorId,
            HatId = o.HatId,
            SkinId = o.SkinId,
            VisorId = o.VisorId,
            PetId = o.PetId,
            NamePlateId = o.NamePlateId,
        };
}

// El host avisa a todos que el traspaso ya se hizo: queda usado y sin infectado, como en su maquina.
[RegisterCustomRpc(2)]
public class TraspasoRpc : RpcDeJugador
{
    public TraspasoRpc(ParasitoPlugin plugin, uint id) : base(plugin, id) { }

    /// <summary>
    /// The body is empty of any sender check: whoever sends it, every client marks the transfer as
    /// used, with no infected player and no cooldown.
    /// </summary>
    public override void Handle(PlayerControl innerNetObject, byte parasito)
    {
        ParasitoState.YaSeTraspaso = true;
        ParasitoState.InfectedId = ParasitoState.Nadie;
        ParasitoState.Cooldown = 0f;
    }
}

// Cambia el texto de la expulsion cuando echan al Parasito con un infectado vivo.
[HarmonyPatch(typeof(ExileController), nameof(ExileController.Begin))]
public static class ExileTextPatch
{
    /// <summary>
    /// The same conditions as ExiledPatch decide when the text is replaced, so the text matches the
    /// transfer.
    /// </summary>
    public static void Postfix(ExileController __instance, ExileController.InitProperties init)
    {
        if (init == null || init.networkedPlayer == null) return;
        if (!ParasitoState.HayRol || ParasitoState.YaSeTraspaso) return;
        if (init.networkedPlayer.PlayerId != ParasitoState.ParasiteId) return;
        if (!ParasitoState.HayInfectado) return;

        string nombre = init.networkedPlayer.PlayerName;

        __instance.completeString = nombre + " era el impostor\nPERO INFECTO A ALGUIEN";
    }
}
