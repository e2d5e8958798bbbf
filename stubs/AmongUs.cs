// Stand-in de Among Us, el juego que carga el plug-in: lo que llaman src/ y el ejemplo. No hay red:
// este proceso es todos los clientes. Lo que src/ parchea lleva NoInlining, para que Harmony lo alcance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AmongUs.GameOptions;
using Il2CppInterop.Runtime.InteropTypes;
using InnerNet;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum StringNames { }
public enum PlayerOutfitType { Default }

public class DestroyableSingleton<T> : MonoBehaviour where T : DestroyableSingleton<T>
{
    // En el juego Instance busca el objeto en la escena; aqui es el ultimo que se creo.
    public static T Instance;
    public static bool InstanceExists => Instance != null;
    public DestroyableSingleton() => Instance = (T)this;
}

public class PlayerControl : MonoBehaviour
{
    public static PlayerControl LocalPlayer;
    public byte PlayerId;
    public NetworkedPlayerInfo Data;
    public CustomNetworkTransform NetTransform;
    public NetworkedPlayerInfo.PlayerOutfit Aspecto;   // lo que se ve de el: nombre, color y ropa

    public Vector2 GetTruePosition() => transform.position;
    [MethodImpl(MethodImplOptions.NoInlining)] public void FixedUpdate() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Exiled() => Data.IsDead = true;
    /// <summary>
    /// Ignores canOverrideRole and sends nothing: the role is set at once through
    /// RoleManager.SetRole, while the game's RpcSetRole also sends the change to the other clients.
    /// </summary>
    public void RpcSetRole(RoleTypes roleType, bool canOverrideRole) => DestroyableSingleton<RoleManager>.Instance.SetRole(this, roleType);
    public void RawSetOutfit(NetworkedPlayerInfo.PlayerOutfit outfit, PlayerOutfitType type) => Aspecto = outfit;
    public void SetName(string name) => Aspecto.PlayerName = name;
    public void SetColor(int bodyColor) => Aspecto.ColorId = bodyColor;
}

public class CustomNetworkTransform : MonoBehaviour
{
    public void RpcSnapTo(Vector2 position) => transform.position = position;
}

public class NetworkedPlayerInfo
{
    public class PlayerOutfit
    {
        public string PlayerName, HatId, SkinId, VisorId, PetId, NamePlateId;
        public int ColorId;
    }

    public byte PlayerId;
    public bool Disconnected, IsDead;
    public PlayerControl Object;
    public RoleBehaviour Role;
    public readonly Dictionary<PlayerOutfitType, PlayerOutfit> Outfits = new();
    public string PlayerName => Outfits[PlayerOutfitType.Default].PlayerName;
    public void SetOutfit(PlayerOutfitType type, PlayerOutfit outfit) => Outfits[type] = outfit;
}

public class GameData : DestroyableSingleton<GameData>
{
    public readonly List<NetworkedPlayerInfo> AllPlayers = new();

    // El id libre mas bajo de los 127 que hay, o -1.
    public sbyte GetAvailableId()
    {
        for (sbyte id = 0; id < 127; id++)
            if (AllPlayers.All(p => p.PlayerId != id)) return id;
        return -1;
    }

    public void AddPlayer(PlayerControl pc, ClientData client)
    {
        var info = new NetworkedPlayerInfo { PlayerId = pc.PlayerId, Object = pc };
        info.SetOutfit(PlayerOutfitType.Default, new NetworkedPlayerInfo.PlayerOutfit { PlayerName = client.PlayerName });
        pc.Data = info;
        pc.Aspecto = info.Outfits[PlayerOutfitType.Default];
        AllPlayers.Add(info);
    }
}

public class AmongUsClient : DestroyableSingleton<AmongUsClient>
{
    public bool AmHost;
    public readonly List<ClientData> allClients = new();
    public ClientData GetClientFromCharacter(PlayerControl character) => allClients.Find(c => c.Character == character);

    // Un solo proceso juega a todos los clientes: no hay a quien anunciarle el objeto nuevo.
    public void Spawn(PlayerControl netObjParent, int ownerId, SpawnFlags flags) { }

    [MethodImpl(MethodImplOptions.NoInlining)] public void OnGameEnd() { }
}

public class GameManager : DestroyableSingleton<GameManager>
{
    public readonly LogicOptions LogicOptions = new();
}

public class LogicOptions
{
    public float GetKillDistance() => GameOptionsManager.Instance.CurrentGameOptions.KillDistance;
}

public class GameOptionsManager : DestroyableSingleton<GameOptionsManager>
{
    public readonly NormalGameOptionsV10 CurrentGameOptions = new();
}

public class RoleBehaviour : MonoBehaviour
{
    public RoleTypes Role, DefaultGhostRole;
    public StringNames StringName, BlurbName, BlurbNameMed, BlurbNameLong;
    public RoleTeamTypes TeamType;
    public int MaxCount;
    public bool CanUseKillButton, CanBeKilled, CanVent, TasksCountTowardProgress;
    public Color NameColor;
    public Sprite RoleIconSolid, RoleIconWhite, RoleScreenshot;
    public bool IsImpostor => TeamType == RoleTeamTypes.Impostor;
}

public class RoleManager : DestroyableSingleton<RoleManager>
{
    public readonly List<RoleBehaviour> AllRoles = new();

    [MethodImpl(MethodImplOptions.NoInlining)] public void Awake() { }

    // Quien es impostor y quien tripulante lo decide el anfitrion al empezar la partida.
    [MethodImpl(MethodImplOptions.NoInlining)] public void SelectRoles() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsImpostorRole(RoleTypes roleType) =>
        roleType is RoleTypes.Impostor or RoleTypes.ImpostorGhost or RoleTypes.Viper;

    // El jugador se queda con una copia del rol de ese tipo.
    public void SetRole(PlayerControl targetPlayer, RoleTypes roleType) =>
        targetPlayer.Data.Role = Instantiate(AllRoles.First(r => r.Role == roleType));
}

public class HudManager : DestroyableSingleton<HudManager>
{
    public KillButton KillButton;
    public readonly NotificationPopper Notifier = new();
    [MethodImpl(MethodImplOptions.NoInlining)] public void Start() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Update() { }
    public void ShowPopUp(string text) => Console.WriteLine($"[popup] {text}");
}

public class NotificationPopper
{
    public void AddDisconnectMessage(string text) => Console.WriteLine($"[pantalla] {text}");
}

public class PassiveButton : MonoBehaviour
{
    public Button.ButtonClickedEvent OnClick = new();
}

public class KillButton : MonoBehaviour
{
    public TextMeshPro buttonLabelText;
    public bool canInteract;
    public float cooldownTimer;
    public PlayerControl currentTarget;
    public void SetCoolDown(float timer, float maxTimer) => cooldownTimer = timer;
    public void SetEnabled() => canInteract = true;
    public void SetDisabled() => canInteract = false;
    public void SetTarget(PlayerControl target) => currentTarget = target;
}

public class MeetingHud : DestroyableSingleton<MeetingHud> { }

public class IntroCutscene : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnDestroy() { }
}

public class ExileController : DestroyableSingleton<ExileController>
{
    public class InitProperties { public NetworkedPlayerInfo networkedPlayer; }

    public string completeString;
    public InitProperties initData;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Begin(InitProperties init)
    {
        initData = init;
        var p = init.networkedPlayer;
        completeString = p.PlayerName + (p.Role != null && p.Role.IsImpostor ? " era el impostor." : " no era el impostor.");
    }

    // Al terminar la pantalla, el expulsado queda fuera.
    public void WrapUp()
    {
        initData.networkedPlayer.Object.Exiled();
        Instance = null;
    }
}

public class TutorialManager : DestroyableSingleton<TutorialManager>
{
    public PlayerControl PlayerPrefab;
    [MethodImpl(MethodImplOptions.NoInlining)] public void Awake() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnDestroy() => Instance = null;
}

public static class Constants
{
    public const int ShipAndAllObjectsMask = 1 << 8;
}

public static class PhysicsHelpers
{
    // Las paredes del mapa, como segmentos. Todas son de la nave, asi que la mascara no filtra nada.
    public static readonly List<(Vector2 a, Vector2 b)> Paredes = new();

    /// <summary>
    /// Only strict crossings block: a wall that touches the line at an end point or lies along it
    /// gives a zero product and lets it through. layerMask and useTriggers are ignored, while the
    /// game's version filters by them.
    /// </summary>
    public static bool AnythingBetween(Vector2 source, Vector2 target, int layerMask, bool useTriggers) =>
        Paredes.Any(p => Lado(source, target, p.a) * Lado(source, target, p.b) < 0
                      && Lado(p.a, p.b, source) * Lado(p.a, p.b, target) < 0);

    private static float Lado(Vector2 a, Vector2 b, Vector2 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
}

namespace InnerNet
{
    public enum SpawnFlags { None }
    public class PlatformSpecificData { }

    public class ClientData
    {
        public string PlayerName;
        public PlatformSpecificData PlatformData;
        public PlayerControl Character;

        /// <summary>
        /// Only the name and platform data are kept; the id, level, product user id and friend code
        /// are dropped, though the game's ClientData stores its id.
        /// </summary>
        public ClientData(int id, string playerName, PlatformSpecificData platformData, uint playerLevel, string productUserId, string friendCode) =>
            (PlayerName, PlatformData) = (playerName, platformData);
    }
}

namespace AmongUs.GameOptions
{
    public enum RoleTypes { Crewmate, Impostor, ImpostorGhost, Viper }
    public enum RoleTeamTypes { Crewmate, Impostor }
    public struct RoleRate { public int MaxCount, Chance; }

    public class RoleDataV10
    {
        public RoleTypes Type;
        public RoleDataV10(RoleTypes type) => Type = type;
    }

    public class NormalGameOptionsV10
    {
        public float KillDistance = 1.8f;   // la distancia "media" de la sala
        public readonly RoleOptionsCollectionV10 RoleOptions = new();
    }

    // Cuantos de cada rol salen por partida y con que probabilidad.
    public class RoleOptionsCollectionV10 : Il2CppObjectBase
    {
        private readonly Dictionary<RoleTypes, RoleRate> roles = new();
        public bool TryGetRoleRates(RoleTypes roleType, ref RoleRate rate) => roles.TryGetValue(roleType, out rate);
        public void AddOrUpdateRole(RoleDataV10 data) => roles[data.Type] = new RoleRate();
        public void SetRoleRate(RoleTypes roleType, int maxCount, int chance) => roles[roleType] = new RoleRate { MaxCount = maxCount, Chance = chance };
        public int GetNumPerGame(RoleTypes roleType) => roles.GetValueOrDefault(roleType).MaxCount;
        public int GetChancePerGame(RoleTypes roleType) => roles.GetValueOrDefault(roleType).Chance;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    // Stand-in de Il2CppInterop: en el juego los objetos de IL2CPP se convierten con TryCast.
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : class => this as T;
    }
}
