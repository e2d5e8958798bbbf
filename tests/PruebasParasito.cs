// Cada trabajo del plug-in, jugado con los comandos del ejemplo sobre los stand-ins del juego.
using System;
using System.IO;
using System.Linq;
using AmongUs.GameOptions;
using Parasito;
using Reactor.Localization.Utilities;
using Reactor.Networking.Rpc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test class. xUnit builds a new instance for each test, so this constructor runs
/// before every test. It swaps the process-wide Console output and resets static state, which is
/// why the assembly attribute above turns off parallel runs. Tests can assign a new Sala to start a
/// fresh room partway through; J and Boton always read the current one.
/// </summary>
public abstract class Partida
{
    // Ana (local, host e impostora) y tres tripulantes, con el Parasito prendido en la sala.
    protected static readonly string[] Sala4 = { "jugador Ana impostor", "jugador Beto", "jugador Carla", "jugador Dani", "rol 1 100" };

    /// <summary>
    /// Holds everything printed through Console. Each call to Jugar clears it first, so Jugar
    /// returns only its own output.
    /// </summary>
    private readonly StringWriter salida = new();
    protected Sala sala;

    protected Partida()
    {
        // These config entries live on the static Sala.Plugin and outlive each test. Restoring
        // each one to its default keeps a "config ..." command from an earlier test from leaking
        // into the next.
        foreach (var clave in new[] { "Habilitado", "CooldownSegundos", "ModoPrueba" })
        {
            var entrada = Sala.Plugin.Config["Parasito", clave];
            entrada.SetSerializedValue(entrada.DefaultValue.ToString());
        }
        ParasitoState.Reset();
        // Redirecting before the Sala is built also captures anything printed while the room is
        // set up.
        Console.SetOut(salida);
        sala = new Sala();
    }

    // Ejecuta los comandos y devuelve lo que se imprimio mientras.
    protected string Jugar(params string[] comandos)
    {
        salida.GetStringBuilder().Clear();
        foreach (var c in comandos) sala.Ejecutar(c);
        return salida.ToString();
    }

    protected PlayerControl J(string nombre) => sala.Buscar(nombre);
    protected KillButton Boton => sala.Boton;
}

/// <summary>
/// Each static entry on ParasitoPlugin must be the very object stored in the plugin config under
/// section "Parasito". Their defaults are true, 30 and false.
/// </summary>
public class Carga : Partida
{
    [Fact]
    public void EnlazaLaConfigYAplicaLosParches()
    {
        foreach (var (clave, entrada, valor) in new (string, object, object)[]
            { ("Habilitado", ParasitoPlugin.Habilitado, true), ("CooldownSegundos", ParasitoPlugin.CooldownSegundos, 30), ("ModoPrueba", ParasitoPlugin.ModoPrueba, false) })
        {
            Assert.Same(entrada, Sala.Plugin.Config["Parasito", clave]);
            Assert.Equal(valor, Sala.Plugin.Config["Parasito", clave].DefaultValue);
        }
        Assert.Equal("cl.zallanor.parasito", Sala.Plugin.Harmony.Id);
        Assert.True(RoleManager.IsImpostorRole(RolCustom.Tipo));
    }
}

public class Registro : Partida
{
    [Fact]
    public void ElParasitoEsUnaCopiaDelImpostorConLosIconosDeViper()
    {
        Jugar("empezar");
        var roles = RoleManager.Instance.AllRoles;
        // Single throws if the role is missing or was added twice.
        var rol = roles.Single(r => r.Role == RolCustom.Tipo);
        Assert.Equal("Parásito", CustomStringName.Textos[rol.StringName]);
        Assert.StartsWith("Infecta a un tripulante", CustomStringName.Textos[rol.BlurbNameLong]);
        Assert.Equal((true, 1), (rol.IsImpostor, rol.MaxCount));
        // The icon must be the same reference as Viper's, not an equal copy.
        Assert.Same(roles.Single(r => r.Role == RoleTypes.Viper).RoleIconSolid, rol.RoleIconSolid);
        var opciones = GameOptionsManager.Instance.CurrentGameOptions.RoleOptions;
        // Starting a room with the role on leaves its options at count 1 and chance 0, even though
        // Sala4 was not used here.
        Assert.Equal((1, 0), (opciones.GetNumPerGame(RolCustom.Tipo), opciones.GetChancePerGame(RolCustom.Tipo)));
    }

    [Fact]
    public void NoSeRegistraDosVecesNiSinImpostorBaseYApagadoNoSaleEnLaSala()
    {
        Jugar("empezar");
        // A second Awake repeats the registration on the same RoleManager, and the role must still
        // appear exactly once.
        RoleManager.Instance.Awake();
        Assert.Single(RoleManager.Instance.AllRoles, r => r.Role == RolCustom.Tipo);

        sala = new Sala();
        // Without the base Impostor role to copy, starting only logs a warning and adds nothing.
        RoleManager.Instance.AllRoles.RemoveAll(r => r.Role == RoleTypes.Impostor);
        Assert.Contains("No encontre el rol Impostor base", Jugar("empezar"));
        Assert.DoesNotContain(RoleManager.Instance.AllRoles, r => r.Role == RolCustom.Tipo);

        sala = new Sala();
        // Apagado en esta maquina igual lo conoce, por si el host lo reparte.
        Assert.Contains("Rol Parasito registrado", Jugar("config Habilitado false", "empezar"));
        // With Habilitado off the role is still registered, but the room offers it zero times.
        Assert.Equal(0, GameOptionsManager.Instance.CurrentGameOptions.RoleOptions.GetNumPerGame(RolCustom.Tipo));
    }
}

public class Reparto : Partida
{
    [Fact]
    public void UnImpostorLoRecibeConElCooldownDelHostYLoConserva()
    {
        Jugar(Sala4);
        // Eva makes a second impostor, so either one may be chosen. The host asks for 200 seconds,
        // yet 120 is stored, so the configured value is bounded before use.
        Jugar("jugador Eva impostor", "config CooldownSegundos 200", "empezar");
        var parasito = ParasitoState.Parasito;
        Assert.Contains(parasito, new[] { J("Ana"), J("Eva") });
        Assert.Equal(RolCustom.Tipo, parasito.Data.Role.Role);
        Assert.Equal(120, ParasitoState.CooldownConfigurado);

        // Si reparten otra vez en la misma partida, sigue siendo el mismo.
        for (int i = 0; i < 10; i++)
        {
            Jugar("empezar");
            Assert.Same(parasito, ParasitoState.Parasito);
        }
    }

    [Fact]
    public void NadieLoRecibeSinHostSinRolEnLaSalaSinImpostorOApagado()
    {
        // Each case gets a fresh room, sets whether this client is host, then starts. The cases
        // are: not host, count overridden to 0, chance 0, no impostor at all, and role disabled.
        void Nadie(bool host, params string[] comandos)
        {
            sala = new Sala();
            AmongUsClient.Instance.AmHost = host;
            Jugar(comandos);
            Jugar("empezar");
            Assert.False(ParasitoState.HayRol);
        }

        Nadie(false, Sala4);
        Nadie(true, Sala4.Append("rol 0 100").ToArray());
        Nadie(true, Sala4.Append("rol 1 0").ToArray());
        Nadie(true, "jugador Beto", "rol 1 100");
        Nadie(true, Sala4.Append("config Habilitado false").ToArray());
    }
}

public class Aviso : Partida
{
    [Fact]
    public void SoloElParasitoLocalVeElAvisoConElCooldownDelHost()
    {
        Jugar(Sala4);
        var texto = Jugar("config CooldownSegundos 200", "empezar");
        Assert.Contains("ERES EL PARASITO", texto);
        Assert.Contains("Cooldown: 120s.", texto);

        sala = new Sala();
        // With Beto joined first and Ana still the impostor, the warning is not printed.
        Assert.DoesNotContain("ERES EL PARASITO", Jugar("jugador Beto", "jugador Ana impostor", "rol 1 100", "empezar"));
    }
}

public class BotonInfectar : Partida
{
    [Fact]
    public void InfectaAlTripulanteCercanoYArrancaElCooldown()
    {
        Jugar(Sala4);
        // The short wait lets the button refresh its target after the game starts. Beto at
        // distance 1 is closer than Carla and Dani at 5.
        Jugar("mover Beto 1 0", "mover Carla 5 0", "mover Dani 0 5", "empezar", "esperar 0.02");
        Assert.Equal((true, true, "INFECTAR", 1f), (Boton.gameObject.activeSelf, Boton.canInteract, Boton.buttonLabelText.text, Boton.transform.localPosition.y));
        Assert.Same(J("Beto"), Boton.currentTarget);

        Jugar("infectar");
        Assert.Same(J("Beto"), ParasitoState.Infectado);
        Assert.Equal(30f, ParasitoState.Cooldown);
        Jugar("esperar 1");
        Assert.False(Boton.canInteract);
        // After one second, the 30-second cooldown reads about 29 and the button stays locked.
        Assert.InRange(Boton.cooldownTimer, 28.9f, 29.1f);
    }

    [Fact]
    public void ElObjetivoEsElTripulanteVivoMasCercanoAlAlcanceYSinPared()
    {
        Jugar(Sala4);
        // Worked case along the axes: Eva at 0.2 becomes an impostor, Beto at 0.3 is expelled, and
        // Carla at 0.4 sits behind the wall along y = 0.2. Fede at 1 then beats Dani at 1.5, Gabi
        // at 1.7 and Hugo at 1.9.
        Jugar("jugador Eva", "jugador Fede", "jugador Gabi", "jugador Hugo",
            "mover Eva 0.2 0", "mover Beto 0.3 0", "pared -1 0.2 1 0.2", "mover Carla 0 0.4",
            "mover Dani 1.5 0", "mover Fede 1 0", "mover Gabi 0 -1.7", "mover Hugo 1.9 0", "empezar", "expulsar Beto");
        RoleManager.Instance.SetRole(J("Eva"), RoleTypes.Impostor);
        Jugar("esperar 0.02");
        Assert.Same(J("Fede"), Boton.currentTarget);

        // With the others moved to 2 and Hugo left at 1.9, nobody is in reach, so reach is under
        // 1.9.
        Jugar("mover Dani -2 0", "mover Fede 2 0", "mover Gabi 0 -2", "esperar 0.02");
        Assert.Null(Boton.currentTarget);
        Assert.False(Boton.canInteract);
    }

    [Fact]
    public void EsperaElCooldownUnInfectadoVivoALaVezYSinUsoCuandoQuedanPocos()
    {
        Jugar(Sala4);
        // Beto at 0.5 is nearest and gets infected, then is expelled. The button is still locked
        // by the cooldown alone.
        Jugar("jugador Eva", "mover Beto 0.5 0", "mover Carla 0 1", "mover Dani -1.2 0", "mover Eva 0 -1.5", "empezar",
            "infectar", "expulsar Beto", "esperar 0.02");
        Assert.False(Boton.canInteract);

        Jugar("esperar 30");
        Assert.True(Boton.canInteract);

        // Carla at 1 is now nearest. Even after 31 seconds, longer than the 30-second cooldown,
        // the button stays locked while she is alive and infected.
        Jugar("infectar", "esperar 31");
        Assert.Same(J("Carla"), ParasitoState.Infectado);
        Assert.False(Boton.canInteract);

        // Quedan dos tripulantes vivos para un impostor: ya no son mas del doble.
        Jugar("expulsar Dani", "esperar 0.02");
        Assert.Equal("SIN USO", Boton.buttonLabelText.text);

        // With only Eva left she is still the target, but the button cannot be used.
        Jugar("expulsar Carla", "esperar 0.02");
        Assert.Same(J("Eva"), Boton.currentTarget);
        Assert.False(Boton.canInteract);
    }

    [Fact]
    public void EnReunionNoSeVeNiBajaElCooldownYSoloLoVeElParasito()
    {
        Jugar(Sala4);
        // A meeting hides the button and freezes the cooldown at 30 for those five seconds.
        Jugar("mover Beto 1 0", "empezar", "infectar", "reunion", "esperar 5");
        Assert.False(Boton.gameObject.activeSelf);
        Assert.Equal(30f, ParasitoState.Cooldown);

        // The expulsion ends the meeting, so five more seconds bring the cooldown to about 25.
        Jugar("expulsar Dani", "esperar 5");
        Assert.True(Boton.gameObject.activeSelf);
        Assert.InRange(ParasitoState.Cooldown, 24.9f, 25.1f);

        sala = new Sala();
        Jugar("jugador Beto", "jugador Ana impostor", "jugador Carla", "jugador Dani", "rol 1 100", "empezar", "esperar 0.02");
        Assert.False(Boton.gameObject.activeSelf);
    }
}

public class Traspaso : Partida
{
    [Fact]
    public void AlEcharloSeMeteEnElInfectadoUnaSolaVez()
    {
        Jugar(Sala4);
        Jugar("jugador Eva", "jugador Fede", "mover Beto 1 0.5", "mover Carla 5 0", "mover Dani 0 5", "mover Eva 0 -5", "mover Fede 5 5",
            "empezar", "infectar", "reunion");
        var (ana, beto) = (J("Ana"), J("Beto"));
        // Expelling someone else leaves the swap unused, and a second meeting follows.
        Assert.Contains("[expulsion] Dani no era el impostor.", Jugar("expulsar Dani", "reunion"));

        Assert.Contains("[expulsion] Ana era el impostor\nPERO INFECTO A ALGUIEN", Jugar("expulsar Ana"));
        Assert.Equal((false, true), (ana.Data.IsDead, beto.Data.IsDead));
        // Ana's object lives on with Beto's name and appearance and takes Beto's position (1,
        // 0.5). Beto's object dies as Ana.
        Assert.Equal(("Beto", "Ana"), (ana.Aspecto.PlayerName, beto.Aspecto.PlayerName));
        Assert.Equal(("Beto", "Ana"), (ana.Data.PlayerName, beto.Data.PlayerName));
        Assert.Equal((1f, 0.5f), (ana.transform.position.x, ana.transform.position.y));
        Assert.Equal((true, ParasitoState.Nadie, false), (ParasitoState.YaSeTraspaso, ParasitoState.InfectedId, ParasitoState.PuedeInfectar()));
        Jugar("esperar 0.02");
        Assert.False(Boton.gameObject.activeSelf);

        // Una segunda vez, aunque tuviera a otro infectado, lo echan como a cualquiera.
        ParasitoState.InfectedId = J("Carla").PlayerId;
        Assert.Contains("Beto era el impostor.", Jugar("reunion", "expulsar Beto"));
        Assert.True(ana.Data.IsDead);

        // A los otros clientes solo les llega el RPC del host, y quedan igual.
        ParasitoState.YaSeTraspaso = false;
        // Send writes, reads back and handles the data in one step, so this shows what a client
        // applies on receiving the host's RPC.
        Rpc<TraspasoRpc>.Instance.Send(ana, ana.PlayerId, true);
        Assert.Equal((true, ParasitoState.Nadie), (ParasitoState.YaSeTraspaso, ParasitoState.InfectedId));
    }

    [Fact]
    public void ConElInfectadoMuertoLoEchanComoACualquiera()
    {
        Jugar(Sala4);
        // Beto, the infected, is expelled first, so the later expulsion of Ana is an ordinary
        // death with no swap.
        Jugar("mover Beto 1 0", "mover Carla 5 0", "mover Dani 0 5", "empezar", "infectar", "expulsar Beto");
        Assert.Contains("[expulsion] Ana era el impostor.", Jugar("expulsar Ana"));
        Assert.True(J("Ana").Data.IsDead);
        Assert.False(ParasitoState.YaSeTraspaso);
        Jugar("esperar 0.02");
        Assert.False(Boton.gameObject.activeSelf);
    }
}

public class FinDePartida : Partida
{
    [Fact]
    public void AlTerminarNoQuedaNadaDelParasito()
    {
        Jugar(Sala4);
        Jugar("mover Beto 1 0", "mover Carla 5 0", "mover Dani 0 5", "empezar", "infectar", "terminar");
        // Ending the game clears the role holder, the infected and the cooldown.
        Assert.Equal((false, ParasitoState.Nadie, 0f), (ParasitoState.HayRol, ParasitoState.InfectedId, ParasitoState.Cooldown));

        // A second round that ends in a swap must also leave the swap flag cleared.
        Jugar("empezar", "infectar", "reunion", "expulsar Ana", "terminar");
        Assert.False(ParasitoState.YaSeTraspaso);
    }
}

public class ModoPrueba : Partida
{
    [Fact]
    public void EnFreeplaySoyElParasitoYCadaF9CreaUnMuneco()
    {
        // In Freeplay with ModoPrueba on, the local player gets the role, and the cooldown of 10
        // is used unchanged, since it is under the 120 seen above.
        var texto = Jugar("config ModoPrueba true", "config CooldownSegundos 10", "freeplay");
        Assert.Contains("Modo prueba: Parasito asignado a 0", texto);
        Assert.Contains("MODO PRUEBA", texto);
        Assert.Equal(RolCustom.Tipo, PlayerControl.LocalPlayer.Data.Role.Role);
        Assert.Equal(10, ParasitoState.CooldownConfigurado);

        Assert.Contains("Muñeco 1 listo", Jugar("F9"));
        Jugar("F9");
        var (bot1, bot2) = (J("Bot 1"), J("Bot 2"));
        // The local player has id 0, so the second dummy has id 2. The first dummy spawns at x 0.6
        // with color 1.
        Assert.Equal((byte)2, bot2.PlayerId);
        Assert.Equal((0.6f, 1), (bot1.transform.position.x, bot1.Aspecto.ColorId));
        Assert.Equal(RoleTypes.Crewmate, bot2.Data.Role.Role);

        // Con dos tripulantes y un impostor el rol sirve igual, y puedo infectar con otro infectado vivo.
        Jugar("infectar", "esperar 10", "mover Bot 2 0.3 0", "infectar");
        // Unlike the normal game, where two crewmates for one impostor show "SIN USO", Freeplay
        // keeps the label "INFECTAR".
        Assert.Equal("INFECTAR", Boton.buttonLabelText.text);
        Assert.Same(bot2, ParasitoState.Infectado);

        // Leaving and reopening Freeplay starts dummy numbering again from 1.
        Jugar("salir", "freeplay");
        Assert.Contains("Muñeco 1 listo", Jugar("F9"));
    }

    [Fact]
    public void ApagadoNoHaceNadaYSiElRolFallaSoloAvisa()
    {
        Assert.DoesNotContain("MODO PRUEBA", Jugar("freeplay", "F9"));
        Assert.False(ParasitoState.HayRol);
        // With the mode off, F9 adds no player.
        Assert.Single(GameData.Instance.AllPlayers);

        RoleManager.Instance.AllRoles.RemoveAll(r => r.Role == RolCustom.Tipo);
        // Removing the role makes assignment fail. The warning goes through
        // Logger<ParasitoPlugin>, yet the local player is still marked as the Parasito.
        Assert.Contains("[Warning:ParasitoPlugin] No pude ponerme el rol en Freeplay", Jugar("config ModoPrueba true", "freeplay"));
        Assert.True(ParasitoState.LocalEsParasito);
    }
}
