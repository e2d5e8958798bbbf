// Stand-in de Reactor, la biblioteca de mods de Among Us, y de Hazel, su red. No hay red: este
// proceso juega a todos los clientes, asi que un RPC se escribe, se lee de vuelta y se atiende una vez.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Unity.IL2CPP;
using Hazel;
using Reactor.Networking;
using Reactor.Networking.Attributes;

namespace Reactor
{
    public static class ReactorPlugin { public const string Id = "gg.reactor.api"; }
}

namespace Reactor.Networking
{
    public enum ModFlags { None, RequireOnAllClients }
}

namespace Reactor.Networking.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ReactorModFlagsAttribute : Attribute { public ReactorModFlagsAttribute(ModFlags flags) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterCustomRpcAttribute : Attribute
    {
        internal static readonly Dictionary<Type, object> Registrados = new();
        public uint Id { get; }
        public RegisterCustomRpcAttribute(uint id) => Id = id;

        // Lo que Reactor hace con cada plug-in que carga BepInEx: crea una vez cada RPC marcado.
        public static void Register(BasePlugin plugin)
        {
            foreach (var tipo in plugin.GetType().Assembly.GetTypes())
                if (tipo.GetCustomAttribute<RegisterCustomRpcAttribute>() is { } rpc)
                    Registrados[tipo] = Activator.CreateInstance(tipo, plugin, rpc.Id);
        }
    }
}

namespace Reactor.Networking.Rpc
{
    public static class Rpc<T>
    {
        public static T Instance => (T)RegisterCustomRpcAttribute.Registrados[typeof(T)];
    }

    public abstract class PlayerCustomRpc<TPlugin, TData> where TPlugin : BasePlugin
    {
        protected PlayerCustomRpc(TPlugin plugin, uint id) { }

        public abstract void Write(MessageWriter writer, TData data);
        public abstract TData Read(MessageReader reader);
        public abstract void Handle(PlayerControl innerNetObject, TData data);

        public void Send(PlayerControl innerNetObject, TData data, bool immediately = false)
        {
            var writer = new MessageWriter();
            Write(writer, data);
            Handle(innerNetObject, Read(new MessageReader(writer.ToByteArray())));
        }
    }
}

namespace Reactor.Utilities
{
    public static class Logger<T>
    {
        public static void Info(string message) => Console.WriteLine($"[Info:{typeof(T).Name}] {message}");
        public static void Warning(string message) => Console.WriteLine($"[Warning:{typeof(T).Name}] {message}");
    }

    public static class Coroutines
    {
        private static readonly List<IEnumerator> enCurso = new();

        // Como en Unity, corre en el momento hasta su primer yield.
        public static void Start(IEnumerator routine)
        {
            if (routine.MoveNext()) enCurso.Add(routine);
        }

        // El bucle del juego la llama una vez por cuadro.
        public static void Avanzar() => enCurso.RemoveAll(r => !r.MoveNext());
    }
}

namespace Reactor.Utilities.Extensions
{
    // src/ importa este espacio de nombres, pero no llama a nada de el.
    public static class Extensions { }
}

namespace Reactor.Localization.Utilities
{
    public static class CustomStringName
    {
        // El texto de cada StringNames nuevo.
        public static readonly Dictionary<StringNames, string> Textos = new();

        public static StringNames CreateAndRegister(string text)
        {
            var nuevo = (StringNames)(10000 + Textos.Count);
            Textos[nuevo] = text;
            return nuevo;
        }
    }
}

namespace Hazel
{
    public class MessageWriter
    {
        private readonly MemoryStream datos = new();
        public void Write(byte value) => datos.WriteByte(value);
        public void Write(int value) => datos.Write(BitConverter.GetBytes(value));
        public byte[] ToByteArray() => datos.ToArray();
    }

    public class MessageReader
    {
        private readonly byte[] datos;
        private int posicion;
        public MessageReader(byte[] buffer) => datos = buffer;
        public byte ReadByte() => datos[posicion++];
        public int ReadInt32() => BitConverter.ToInt32(datos, (posicion += 4) - 4);
    }
}
