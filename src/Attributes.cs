/*
 * Declares two empty marker attributes, one for plugin classes and one for patcher classes, each
 * taking an optional id, name and version. Because of Conditional, their uses stay in metadata
 * only where the CodeGeneration symbol is defined.
 */
using System;
using System.Diagnostics;

#nullable enable
namespace BepInEx
{
    [Conditional("CodeGeneration")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    sealed class BepInAutoPluginAttribute : Attribute
    {
        /// <summary>
        /// The arguments are not stored anywhere.
        /// </summary>
        public BepInAutoPluginAttribute(
            string? id = null,
            string? name = null,
            string? version = null)
        {
        }
    }
}

namespace BepInEx.Preloader.Core.Patching
{
    [Conditional("CodeGeneration")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    sealed class PatcherAutoPluginAttribute : Attribute
    {
        public PatcherAutoPluginAttribute(
            string? id = null,
            string? name = null,
            string? version = null)
        {
        }
    }
}
