using AmongUs.GameOptions;
using HarmonyLib;
using Reactor.Localization.Utilities;
using Reactor.Utilities;
using UnityEngine;

namespace Parasito;

// El rol en si mismo. Toma el rol de Impostor y lo copia cambiando el nombre y el id:
// usa el mismo prefab, asi que sale el personaje de impostor, el color rojo y el boton de
// matar sin que yo tenga que crear nada desde cero.
//
// Si no lo registro, todo esto tambien funciona igual pero el resultado sale "Impostor"
// y no "Parasito": me tocaria explicarlo cada vez.
public static class RolCustom
{
    /// <summary>
    /// The value travels in RpcSetRole and is matched against AllRoles, so every client must use
    /// the same number.
    /// </summary>
    public const RoleTypes Tipo = (RoleTypes)150;

    // Por fuera el juego lo ve como un impostor de los demas.
    public static RoleBehaviour Behaviour;
    public static StringNames Nombre;
    public static StringNames Blurb;

    public static bool Registrado => Behaviour != null;

    // Si el rol no esta agregado a alguna de las tabla, no sale en las opciones ni en el
    // resultado, y encima no se puede prender en la sala.
    public static void AsegurarOpciones()
    {
        if (!Registrado) return;

        // Only the V10 options collection is handled; any other collection is left untouched.
        var roleOptions = GameOptionsManager.Instance?.CurrentGameOptions?.RoleOptions;
        var v10 = roleOptions?.TryCast<RoleOptionsCollectionV10>();
        if (v10 == null) return;

        RoleRate rate = default;
        // If the role is already listed, the rates the host set are kept as they are.
        if (v10.TryGetRoleRates(Tipo, ref rate)) return;

        v10.AddOrUpdateRole(new RoleDataV10(Tipo));
        // Added with count 1 and chance 0, so the role is listed but stays off until the chance is
        // raised; SelectRolesPatch stops when the chance is 0 or less.
        v10.SetRoleRate(Tipo, 1, 0);
    }

    public static RoleBehaviour BuscarEnLista(RoleManager manager, RoleTypes tipo)
    {
        foreach (RoleBehaviour role in manager.AllRoles)
            if (role != null && role.Role == tipo) return role;

        return null;
    }
}

// Con Awake Postfix el rol ya esta metido en la lista cuando RoleManager arma los equipos.
[HarmonyPatch(typeof(RoleManager), nameof(RoleManager.Awake))]
public static class RegistrarRolPatch
{
    /// <summary>
    /// Skipped when the role is already in the list, so a repeated Awake never adds a duplicate.
    /// </summary>
    public static void Postfix(RoleManager __instance)
    {
        if (RolCustom.BuscarEnLista(__instance, RolCustom.Tipo) != null) return;

        RoleBehaviour impostor = RolCustom.BuscarEnLista(__instance, RoleTypes.Impostor);

        if (impostor == null)
        {
            Logger<ParasitoPlugin>.Warning("No encontre el rol Impostor base, no registro el Parasito.");
            return;
        }

        // De este otro rol de impostor le tomo los iconos.
        RoleBehaviour vibora = RolCustom.BuscarEnLista(__instance, RoleTypes.Viper);

        // The strings are registered only once and reused by every later RoleManager.
        if (RolCustom.Nombre == default)
        {
            RolCustom.Nombre = CustomStringName.CreateAndRegister("Parásito");
            RolCustom.Blurb = CustomStringName.CreateAndRegister(
                "Infecta a un tripulante. Si te echan, te traspasas a su cuerpo y sigues jugando.");
        }

        GameObject go = Object.Instantiate(impostor.gameObject);
        go.name = "ParasitoRole";
        // DontDestroyOnLoad keeps the cloned role alive across scene loads, because
        // RolCustom.Behaviour keeps pointing at it.
        Object.DontDestroyOnLoad(go);

        var role = go.GetComponent<RoleBehaviour>();
        // The clone starts as a full copy of the Impostor role; only the fields set below differ.
        role.Role = RolCustom.Tipo;
        role.StringName = RolCustom.Nombre;
        role.BlurbName = RolCustom.Blurb;
        role.BlurbNameMed = RolCustom.Blurb;
        role.BlurbNameLong = RolCustom.Blurb;

        // Equipo impostor para que sea contra los tripulantes y salga en el mismo lado de la pantalla de resultados.
        role.TeamType = RoleTeamTypes.Impostor;

        role.MaxCount = 1;
        role.CanUseKillButton = true;
        role.CanBeKilled = true;

        // Si muere, pasa a ser un fantasma de impostor.
        role.CanVent = true;
        role.TasksCountTowardProgress = false;
        role.DefaultGhostRole = RoleTypes.ImpostorGhost;
        role.NameColor = impostor.NameColor;

        if (vibora != null)
        {
            role.RoleIconSolid = vibora.RoleIconSolid;
            role.RoleIconWhite = vibora.RoleIconWhite;
            role.RoleScreenshot = vibora.RoleScreenshot;
        }

        // Added to AllRoles before Behaviour is set, so Registrado becomes true only once the role
        // can be found.
        __instance.AllRoles.Add(role);

        RolCustom.Behaviour = role;

        // Lo registro aunque este apagado: el que reparte es el host y los demas tienen que
        // conocer el rol. Apagado solo no lo agrego a las opciones de la sala.
        if (ParasitoPlugin.Habilitado.Value) RolCustom.AsegurarOpciones();

        Logger<ParasitoPlugin>.Info("Rol Parasito registrado en AllRoles.");
    }
}

[HarmonyPatch(typeof(RoleManager), nameof(RoleManager.IsImpostorRole))]
public static class IsImpostorRolePatch
{
    /// <summary>
    /// Makes the game treat the custom role type as an impostor wherever it asks this method.
    /// </summary>
    public static void Postfix(RoleTypes roleType, ref bool __result)
    {
        if (roleType == RolCustom.Tipo) __result = true;
    }
}
