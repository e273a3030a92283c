using System;
using System.IO;
using System.Reflection;
using BririRel.Interactable;
using BririRel.Serialization;
using FullSerializer;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Base of every test: a fresh stand-in engine, with persistent data in a folder of its own.
    /// </summary>
    public abstract class TestGame : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "BririRelTests", Guid.NewGuid().ToString("N"));

        protected TestGame()
        {
            StandIn.Reset();
            StandIn.SetDataFolders(DataFolder);
            UnityEngine.Random.InitState(1);
            // The interaction manager outlives scenes; a run of the game starts with none open.
            typeof(InteractionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            StandIn.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        /// <summary>Presses a button for one frame and runs the given number of frames.</summary>
        protected static void Press(string button, int frames = 1)
        {
            StandIn.Press(button);
            StandIn.Step(frames);
        }

        /// <summary>Reads JSON through the game's own serializer, converters and processors.</summary>
        protected static T Parse<T>(string json)
        {
            object value = null;
            SerializationSystem.Serializer.TryDeserialize(fsJsonParser.Parse(json), typeof(T), ref value).AssertSuccessWithoutWarnings();
            return (T)value;
        }
    }
}
