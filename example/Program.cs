// Hace de juego (Among Us con BepInEx), que aqui no corre: carga el plug-in como BepInEx y juega
// una partida con los comandos que lee, uno por linea.
using System;
using System.Collections.Generic;
using System.Globalization;
using AmongUs.GameOptions;
using BepInEx;
using InnerNet;
using Parasito;
using Reactor.Localization.Utilities;
using Reactor.Networking.Attributes;
using Reactor.Utilities;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

// Each input line is one command, and the loop ends at end of input. Exceptions that Ejecutar
// catches only print a message, so the following lines still run.
var sala = new Sala();
for (string linea; (linea = Console.ReadLine()) != null;)
    sala.Ejecutar(linea);

public class Sala
{
    /// <summary>
    /// The plug-in, the RPC registration and the HUD are static, so every Sala in the process
    /// shares them, while the per-Sala singletons below are replaced.
    /// </summary>
    public static readonly ParasitoPlugin Plugin = new();
    // Una sola HUD en todo el proceso: src/ crea el boton INFECTAR una vez.
    private static readonly HudManager Hud = new GameObject("Hud").AddComponent<HudManager>();

    // Lo que hace BepInEx al arrancar el juego: Reactor registra los RPC del plug-in y despues se carga.
    static Sala()
    {
        // The RPC objects are created before Load runs, so anything that fetches them through
        // Rpc<T>.Instance during or after Load finds them.
        RegisterCustomRpcAttribute.Register(Plugin);
        Plugin.Load();
        var info = (BepInPlugin)Attribute.GetCustomAttribute(typeof(ParasitoPlugin), typeof(BepInPlugin));
        Console.WriteLine($"[BepInEx] cargado {info.Name} {info.Version} ({info.GUID})");

        // The kill button is made a child of the HUD transform so that Boton can find the INFECTAR
        // button as its sibling through the shared parent.
        var boton = new GameObject("KillButton");
        boton.transform.parent = Hud.transform;
        Hud.KillButton = boton.AddComponent<KillButton>();
        Hud.KillButton.buttonLabelText = boton.AddComponent<TextMeshPro>();
        boton.AddComponent<PassiveButton>();
    }

    /// <summary>
    /// Creating a component sets its DestroyableSingleton.Instance, so the RoleManager, GameData,
    /// client, game manager and options of the newest Sala become the ones in use.
    /// </summary>
    private readonly RoleManager roles = new GameObject("RoleManager").AddComponent<RoleManager>();
    /// <summary>
    /// Template that Unir and the tutorial clone; it is never added to GameData itself.
    /// </summary>
    private readonly PlayerControl molde = new GameObject("Jugador").AddComponent<PlayerControl>();
    /// <summary>
    /// Players marked as impostor when they join; Empezar gives them the Impostor role only when it
    /// starts a new game.
    /// </summary>
    private readonly HashSet<PlayerControl> impostores = new();
    /// <summary>
    /// despierto makes RoleManager.Awake run once per Sala; enPartida keeps Empezar from resetting
    /// deaths and roles while a game runs, and "terminar" clears it.
    /// </summary>
    private bool despierto, enPartida;

    public Sala()
    {
        // Roles that SetRole can copy: Crewmate, Impostor and Viper, the last two on the impostor
        // team; asking for any other type makes SetRole throw InvalidOperationException.
        foreach (var (tipo, equipo) in new[] { (RoleTypes.Crewmate, RoleTeamTypes.Crewmate), (RoleTypes.Impostor, RoleTeamTypes.Impostor), (RoleTypes.Viper, RoleTeamTypes.Impostor) })
        {
            var rol = new GameObject(tipo.ToString()).AddComponent<RoleBehaviour>();
            (rol.Role, rol.TeamType, rol.RoleIconSolid) = (tipo, equipo, new Sprite());
            roles.AllRoles.Add(rol);
        }
        new GameObject("GameData").AddComponent<GameData>();
        new GameObject("AmongUsClient").AddComponent<AmongUsClient>().AmHost = true;
        new GameObject("GameManager").AddComponent<GameManager>();
        new GameObject("GameOptionsManager").AddComponent<GameOptionsManager>();
        // Instantiate remaps fields that point at components of the copied object, so each cloned
        // player's NetTransform points at its own CustomNetworkTransform.
        molde.NetTransform = molde.gameObject.AddComponent<CustomNetworkTransform>();
        (PlayerControl.LocalPlayer, MeetingHud.Instance, ExileController.Instance, TutorialManager.Instance) = (null, null, null, null);
        // The local player, the meeting, exile and tutorial instances and the walls are static, so
        // they are cleared to start each Sala empty.
        PhysicsHelpers.Paredes.Clear();
    }

    /// <summary>
    /// Null until a sibling named ParasitoInfectarButton with a KillButton exists under the HUD.
    /// </summary>
    public KillButton Boton => Hud.KillButton.transform.parent.Find("ParasitoInfectarButton")?.GetComponent<KillButton>();

    /// <summary>
    /// Needs the exact name. With repeated names the first player wins, and an unknown name throws
    /// KeyNotFoundException, which Ejecutar reports.
    /// </summary>
    public PlayerControl Buscar(string nombre) =>
        GameData.Instance.AllPlayers.Find(p => p.PlayerName == nombre)?.Object ?? throw new KeyNotFoundException($"no hay un jugador '{nombre}'");

    public void Ejecutar(string linea)
    {
        // Empty tokens are dropped, so "mover  Ana   1 2" gives mover, Ana, 1, 2, and a blank line
        // does nothing.
        var p = linea.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (p.Length == 0) return;
        // Invariant culture, so "1.5" always parses the same; text that isn't a number throws
        // FormatException.
        float N(int i) => float.Parse(p[i], CultureInfo.InvariantCulture);
        // Joins tokens 1 to hasta-1 so that names may contain spaces. For "mover Ana Maria 3 4",
        // Nombre(3) gives "Ana Maria" and N(3), N(4) give 3 and 4; with hasta ≤ 1 it throws and
        // the line is reported as missing data.
        string Nombre(int hasta) => hasta > 1 ? string.Join(' ', p[1..hasta]) : throw new IndexOutOfRangeException();
        try
        {
            switch (p[0])
            {
                // The name is a single token here, and only an exact third token "impostor" marks
                // the player.
                case "jugador": Unir(p[1], p.Length > 2 && p[2] == "impostor"); break;
                // An unknown key throws KeyNotFoundException; a value of the wrong type throws
                // FormatException or InvalidCastException.
                case "config": Plugin.Config["Parasito", p[1]].SetSerializedValue(p[2]); break;
                // The numbers are parsed as float and then truncated, so "rol 2.7 50" sets count 2
                // and chance 50.
                case "rol": GameOptionsManager.Instance.CurrentGameOptions.RoleOptions.SetRoleRate(RolCustom.Tipo, (int)N(1), (int)N(2)); break;
                // A wall segment from (x1, y1) to (x2, y2), which then blocks lines of sight that
                // strictly cross it.
                case "pared": PhysicsHelpers.Paredes.Add((new Vector2(N(1), N(2)), new Vector2(N(3), N(4)))); break;
                case "mover": Buscar(Nombre(p.Length - 2)).transform.position = new Vector2(N(p.Length - 2), N(p.Length - 1)); break;
                case "empezar": Empezar(); break;
                // Seconds become frames of fixedDeltaTime: "esperar 1.5" runs 75 frames, and a
                // result of 0 or less runs none.
                case "esperar": for (int i = (int)Math.Round(N(1) / Time.fixedDeltaTime); i > 0; i--) Cuadro(); break;
                // One frame runs first so that the HUD update can refresh the button before the
                // click.
                case "infectar": Cuadro(); Infectar(); break;
                // Creating the MeetingHud sets MeetingHud.Instance; Expulsar clears it again.
                case "reunion": new GameObject("MeetingHud").AddComponent<MeetingHud>(); break;
                // Every token after the command is part of the name.
                case "expulsar": Expulsar(Buscar(Nombre(p.Length))); break;
                case "terminar": AmongUsClient.Instance.OnGameEnd(); enPartida = false; break;
                case "freeplay": Freeplay(); break;
                // F9 counts as pressed only during this one frame, so GetKeyDown sees it exactly
                // once.
                case "F9": Input.Apretadas.Add(KeyCode.F9); Cuadro(); Input.Apretadas.Clear(); break;
                case "salir": (TutorialManager.Instance ?? throw new InvalidOperationException("no estas en Freeplay")).OnDestroy(); break;
                case "estado": Estado(); break;
                default: Console.WriteLine($"no conozco el comando '{p[0]}'"); break;
            }
        }
        catch (IndexOutOfRangeException) { Console.WriteLine($"faltan datos en '{linea}'"); }
        catch (Exception e) when (e is FormatException or KeyNotFoundException or InvalidOperationException or InvalidCastException)
        {
            Console.WriteLine($"no se puede '{linea}': {e.Message}");
        }
    }

    private void Unir(string nombre, bool impostor)
    {
        // The copy is not in GameData until AddPlayer, and it gets its own components.
        var pc = Object.Instantiate(molde);
        // Takes the lowest free id; when all 127 are taken, -1 becomes 255 through the byte cast.
        pc.PlayerId = (byte)GameData.Instance.GetAvailableId();
        // Character links the client to its player so that GetClientFromCharacter can find it.
        var cliente = new ClientData(pc.PlayerId, nombre, new PlatformSpecificData(), 1u, "", "") { Character = pc };
        AmongUsClient.Instance.allClients.Add(cliente);
        GameData.Instance.AddPlayer(pc, cliente);
        // Colours cycle through 12 values: id 13 gets colour 1.
        pc.SetColor(pc.PlayerId % 12);
        // Everyone joins as Crewmate; the impostor mark only takes effect in Empezar.
        roles.SetRole(pc, RoleTypes.Crewmate);
        if (impostor) impostores.Add(pc);
        // Only the first player to join becomes the local player; Freeplay clears it to seat a new
        // one.
        PlayerControl.LocalPlayer ??= pc;
    }

    private void Despertar()
    {
        if (!despierto) roles.Awake();
        despierto = true;
    }

    private void Empezar()
    {
        Despertar();
        // A second "empezar" during a game keeps deaths and roles, but it still runs SelectRoles,
        // Hud.Start and the intro again.
        if (!enPartida)
            foreach (var info in GameData.Instance.AllPlayers)
            {
                info.IsDead = false;
                roles.SetRole(info.Object, impostores.Contains(info.Object) ? RoleTypes.Impostor : RoleTypes.Crewmate);
            }
        enPartida = true;
        roles.SelectRoles();
        Hud.Start();
        // Calling OnDestroy at once plays the end of the intro with no waiting.
        new GameObject("IntroCutscene").AddComponent<IntroCutscene>().OnDestroy();
    }

    // Un cuadro del juego.
    private void Cuadro()
    {
        // Order in each frame: every player's FixedUpdate, then the HUD, then one step of each
        // running coroutine.
        foreach (var info in GameData.Instance.AllPlayers) info.Object.FixedUpdate();
        Hud.Update();
        Coroutines.Avanzar();
    }

    private void Infectar()
    {
        // Clicking runs every listener added to the button's PassiveButton. A hidden button is not
        // clicked.
        if (Boton is { } boton && boton.gameObject.activeSelf) boton.GetComponent<PassiveButton>().OnClick.Invoke();
        else Console.WriteLine("el boton INFECTAR no esta a la vista");
    }

    private void Expulsar(PlayerControl pc)
    {
        var exilio = new GameObject("ExileController").AddComponent<ExileController>();
        // Begin builds the exile text from the player's role; WrapUp marks the player dead and
        // clears ExileController.Instance.
        exilio.Begin(new ExileController.InitProperties { networkedPlayer = pc.Data });
        Console.WriteLine($"[expulsion] {exilio.completeString}");
        exilio.WrapUp();
        MeetingHud.Instance = null;
    }

    // Freeplay: una partida aparte, solo con el jugador local.
    private void Freeplay()
    {
        Despertar();
        // The name is kept before the lists are emptied; "Jugador" is used when there is no local
        // player.
        string nombre = PlayerControl.LocalPlayer?.Data.PlayerName ?? "Jugador";
        // Only players and clients are cleared; the impostor marks and enPartida stay.
        GameData.Instance.AllPlayers.Clear();
        AmongUsClient.Instance.allClients.Clear();
        PlayerControl.LocalPlayer = null;
        var tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
        tutorial.PlayerPrefab = molde;
        tutorial.Awake();
        Hud.Start();
        // LocalPlayer was set to null above, so the player who joins here becomes the local
        // player.
        Unir(nombre, false);
        Cuadro();
    }

    private void Estado()
    {
        foreach (var info in GameData.Instance.AllPlayers)
        {
            var pc = info.Object;
            // Uses the text registered for a custom role name, falls back to the enum name, and
            // shows "-" when there is no role.
            string rol = info.Role == null ? "-" : CustomStringName.Textos.GetValueOrDefault(info.Role.StringName, info.Role.Role.ToString());
            Console.WriteLine($"{info.PlayerId} {pc.Aspecto.PlayerName} (color {pc.Aspecto.ColorId}) {rol} {(info.IsDead ? "muerto" : "vivo")} en {pc.transform.position.x:0.##},{pc.transform.position.y:0.##}");
        }
        Console.WriteLine($"parasito: {ParasitoState.Parasito?.Data.PlayerName ?? "nadie"}, infectado: {ParasitoState.Infectado?.Data.PlayerName ?? "nadie"}, " +
            $"cooldown {ParasitoState.Cooldown:0.##}/{ParasitoState.CooldownConfigurado}s, traspaso {(ParasitoState.YaSeTraspaso ? "usado" : "sin usar")}");
        if (Boton is { } b)
            Console.WriteLine($"boton: {(b.gameObject.activeSelf ? "visible" : "oculto")}, {(b.canInteract ? "activo" : "inactivo")}, '{b.buttonLabelText.text}', " +
                $"cooldown {b.cooldownTimer:0.##}, objetivo {(b.currentTarget ? b.currentTarget.Data.PlayerName : "nadie")}");
    }
}
