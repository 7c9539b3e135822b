/*
 * Runs IEnumerator routines as stoppable, pausable tasks, stepped by coroutines on one shared,
 * lazily created scene object. A Task stores its routine and starts a wrapper coroutine that
 * advances the routine one step per resume. When the loop ends, the wrapper calls the finished
 * callback with whether Stop ended it. Every Task joins the static RunningTasks list when
 * constructed and leaves it when it finishes. Task<T> passes a typed parameter to that callback,
 * and TaskUtils offers start, restart and stop helpers that accept null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using Debug = UnityEngine.Debug;

namespace Jalvirel
{
    /// <summary> The Task Manager Is able to start and keep track of multiple instances of the same or different coroutines in a single script lifespan. It uses Task to stop and start coroutines no matter where they are at. </summary>
    public class JalvirelTaskManager : JalvirelComponent, ICoreSystem
    {
        private static JalvirelTaskManager instance;
        public static JalvirelTaskManager Instance
        {
            get
            {
                // The host object is created on first use, and its Start marks it
                // DontDestroyOnLoad so tasks survive scene loads; since the coroutines run on this
                // component, destroying it halts every task.
                if( instance == null)
                {
                    // Create the task manager object if it doesn't exist in the scene
                    GameObject jalvirelManagerObj = new GameObject("Jalvirel Tasks");
                    instance = jalvirelManagerObj.AddComponent<JalvirelTaskManager>();

                }
                return instance;
            }
        }

        public static List<Task> RunningTasks = new List<Task>();


        void Start()
        {
            DontDestroyOnLoad(this);
        }
    }

    public class Task<T> : Task
    {
        public T Parameter;
        public Task(IEnumerator c, bool autoStart, GenericDelegate<bool, T> OnFinished = null, T extraParameter = default(T)) : base(c, autoStart, null)
        {
            // Hooks the base event so each finish is forwarded, with Parameter, to the hiding
            // typed event. The base constructor may already have started the run, but the run
            // waits a frame before its first step, so this hookup is in place first.
            base.callback += new GenericDelegate<bool>(OnGenericTaskFinished);
            callback = OnFinished;
            Parameter = extraParameter;
        }

        public new event GenericDelegate<bool, T> callback;

        private void OnGenericTaskFinished(bool manual)
        {
            if(callback != null)
                callback(manual, Parameter);
        }
    }

    public class Task
    {
        IEnumerator coroutine;
        public bool Running { get; private set; } // determines if the coroutine is still running
        public bool Paused { get; set; }
        bool manuallyStopped;
        int runId;

        public event GenericDelegate<bool> callback;

        public class Metadata
        {
            System.Diagnostics.StackTrace callingMethodInfo;

            public Metadata( System.Diagnostics.StackTrace callingMethodInfo)
            {
                this.callingMethodInfo = callingMethodInfo;
                this.StartTime = Time.time;
            }

            public string NicelyFormattedCallingMethodInfo
            {
                get
                {
                    var callingFrame = callingMethodInfo.GetFrame(1);
                    return "" + callingFrame.GetMethod().Name + " (" + Path.GetFileName(callingFrame.GetFileName()) + ":" + callingFrame.GetFileLineNumber() + ")";
                }
            }

            public float StartTime { get; private set; }

            public float ElapsedTime
            {
                get
                {
                    return Time.time - StartTime;
                }
            }
        }
        public Metadata metadata { get; private set; }

        public Task(IEnumerator c, bool autoStart = true, GenericDelegate<bool> OnFinishedCallback = null)
        {
            coroutine = c;
            callback = OnFinishedCallback;
            if (autoStart)
            {
                Start();
            }

            // Frame 0 of this trace is the constructor itself; Metadata reports frame 1, the
            // caller above it.
            var stackTrace = new StackTrace(true);
            metadata = new Metadata(stackTrace);
            JalvirelTaskManager.RunningTasks.Add(this);
        }

        public void Start()
        {
            Running = true;
            // Bumping runId supersedes any earlier run of this task. For example, a second Start
            // makes runId 2, so the run started with id 1 leaves its loop at its next resume and
            // exits without calling TaskFinished.
            runId++;
            JalvirelTaskManager.Instance.StartCoroutine(RunTask());
        }
        public void Stop()
        {
            // The run loop sees Running false at its next resume, stops advancing the routine and
            // reports manual = true.
            manuallyStopped = true;
            Running = false;
        }
        public void Pause()
        {
            Paused = true;
        }
        public void Unpause()
        {
            Paused = false;
        }
        public static void Pause(Task task, bool doPause)
        {
            if (task != null)
            {
                task.Paused = doPause;
            }
        }
        public static void Stop(Task task)
        {
            if (task != null)
                task.Stop();
        }

        IEnumerator RunTask()
        {
            int id = runId;
            manuallyStopped = false;
            // Waiting one frame before the first step lets the constructor finish registering the
            // task and attaching callbacks.
            yield return null;
            IEnumerator e = coroutine;
            while (Running && id == runId)
            {
                // While paused the routine is not advanced; the loop just yields each frame until
                // it is unpaused or stopped.
                if (Paused)
                    yield return null;
                else
                {
                    if (e != null && e.MoveNext())
                    {
                        yield return e.Current;
                    }
                    else
                    {
                        // A null or exhausted routine ends the loop, and TaskFinished then reports
                        // whatever manuallyStopped holds, normally false.
                        Running = false;
                    }
                }
            }
            if (id != runId)
                yield break;
            TaskFinished(manuallyStopped);
        }

        protected void TaskFinished(bool manual)
        {
            if(callback != null)
                callback(manual);

            JalvirelTaskManager.RunningTasks.Remove(this);

        }
    }

    public static class TaskUtils
    {
        public static bool IsRunning(Task task)
        {
            return task != null && task.Running;
        }

        public static Task StartIfNotRunning(Task task, IEnumerator c, bool autoStart = true, GenericDelegate<bool> OnFinishedCallback = null)
        {
            if (task != null && task.Running)
                return task;
            return new Task(c, autoStart, OnFinishedCallback);
        }

        /// <summary>
        /// The old task is only flagged here. It reports its finish with manual = true at its next
        /// resume, after the new task already exists.
        /// </summary>
        public static Task StartOrRestart(Task task, IEnumerator c, bool autoStart = true, GenericDelegate<bool> OnFinishedCallback = null)
        {
            if (task != null)
                task.Stop();
            return new Task(c, autoStart, OnFinishedCallback);
        }
        public static Task StartOrRestart<T>(Task task, IEnumerator c, bool autoStart = true, GenericDelegate<bool, T> OnFinishedCallback = null, T argument = default(T))
        {
            if (task != null)
                task.Stop();
            return new Task<T>(c, autoStart, OnFinishedCallback, argument);
        }

        /// <summary>Stops the target task if it exists</summary>
        public static void StopIfExists(this Task task)
        {
            if(task != null)
                task.Stop();
        }
    }
}
