// Stand-in de UnityEngine, el motor del juego: no hay escena ni dibujo, solo los objetos, sus
// componentes, vectores, teclas y cuadros que usan src/ y el ejemplo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null reference is false here; in Unity a destroyed object also compares false.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;

        // Copia el GameObject con sus componentes; lo que apuntaba a uno de ellos apunta a su copia.
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            // Children are not copied and the copy keeps the same name, while Unity copies the
            // whole hierarchy and appends "(Clone)" to the name.
            var go = original as GameObject ?? (original as Component).gameObject;
            var copia = new GameObject(go.name);
            copia.transform.parent = parent;

            var mapa = new Dictionary<Object, Object> { [go] = copia, [go.transform] = copia.transform };
            foreach (var c in go.componentes.Where(c => c is not Transform))
                copia.componentes.Add((Component)(mapa[c] = (Component)c.MemberwiseClone()));
            foreach (var c in copia.componentes)
                for (var tipo = c.GetType(); tipo != null; tipo = tipo.BaseType)
                    foreach (var campo in tipo.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (campo.GetValue(c) is Object o && mapa.TryGetValue(o, out var nuevo)) campo.SetValue(c, nuevo);

            return (T)mapa[original];
        }

        /// <summary>
        /// Only deactivates a GameObject and does nothing to a component; Unity removes either one.
        /// </summary>
        public static void Destroy(Object o) => (o as GameObject)?.SetActive(false);

        // No hay escenas que cargar: todo queda.
        public static void DontDestroyOnLoad(Object o) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> componentes = new();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            componentes.Add(c);
            return c;
        }

        public T GetComponent<T>() => componentes.OfType<T>().FirstOrDefault();
        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }
    public class Sprite : Object { }
    public struct Color { }

    public class Transform : Component
    {
        private readonly List<Transform> hijos = new();
        private Transform padre;
        /// <summary>
        /// Plain independent fields here: setting one doesn't change the other, as it does in
        /// Unity.
        /// </summary>
        public Vector3 position, localPosition;

        public Transform parent
        {
            get => padre;
            set { padre?.hijos.Remove(this); padre = value; value?.hijos.Add(this); }
        }

        public Transform Find(string n) => hijos.Find(h => h.name == n);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static class Time { public static float fixedDeltaTime = 0.02f; }
    public static class Mathf { public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max); }

    public static class Random
    {
        private static readonly System.Random azar = new();
        public static int Range(int minInclusive, int maxExclusive) => azar.Next(minInclusive, maxExclusive);
    }

    public enum KeyCode { F9 = 290 }

    public static class Input
    {
        // Las teclas que el anfitrion aprieta durante este cuadro.
        public static readonly HashSet<KeyCode> Apretadas = new();
        public static bool GetKeyDown(KeyCode key) => Apretadas.Contains(key);
    }
}

namespace UnityEngine.UI
{
    public class Button
    {
        public class ButtonClickedEvent
        {
            private readonly List<Action> oyentes = new();
            public void AddListener(Action call) => oyentes.Add(call);
            public void Invoke() => oyentes.ForEach(a => a());
        }
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component { public string text; }
}
