// A plain stand-in for the Unity engine, not the engine: only the members that src/*.cs call,
// behaving as the scripts rely on. The host (example/) creates the objects and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }
    }

    public class Transform
    {
        public Vector3 position { get; set; }
    }

    public class Material
    {
        // Blank placeholder art: every material starts white.
        public Color color { get; set; } = new Color(1, 1, 1);
    }

    public class Renderer
    {
        public Material material { get; set; } = new Material();
    }

    public class GameObject
    {
        readonly Renderer renderer = new Renderer();

        public Transform transform { get; } = new Transform();

        // Every object has a Renderer with its own Material; no other component exists.
        public T GetComponent<T>() where T : class => renderer as T;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class MonoBehaviour
    {
        // A started routine and what holds it: a WaitForSeconds with its time left, a request
        // being sent, or anything else for one frame.
        sealed class Routine
        {
            public IEnumerator body;
            public object hold;
            public float timeLeft;
        }

        readonly List<Routine> routines = new List<Routine>();

        public Transform transform { get; } = new Transform();

        public static void print(object message) => Console.WriteLine(message);

        // Runs the routine to its first yield at once; RunFrame resumes it afterwards.
        public void StartCoroutine(IEnumerator routine)
        {
            var started = new Routine { body = routine };
            if (Resume(started))
                routines.Add(started);
        }

        // Called by the host once a frame, with that frame's length: resumes this behaviour's
        // routines whose hold is over. A frame that resumes a routine held by a request waits for
        // that request to finish, so frame time stays fixed whatever the network's speed.
        public void RunFrame(float frameLength)
        {
            foreach (var routine in routines.ToArray())
            {
                if (routine.hold is WaitForSeconds && (routine.timeLeft -= frameLength) > 0)
                    continue;
                if (routine.hold is UnityWebRequestAsyncOperation sending)
                    sending.task.Wait();
                if (!Resume(routine))
                    routines.Remove(routine);
            }
        }

        // False once the routine has ended, or thrown: that is logged and ends this routine alone.
        static bool Resume(Routine routine)
        {
            try
            {
                if (!routine.body.MoveNext())
                    return false;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            routine.hold = routine.body.Current;
            if (routine.hold is WaitForSeconds wait)
                routine.timeLeft = wait.seconds;
            return true;
        }
    }
}
