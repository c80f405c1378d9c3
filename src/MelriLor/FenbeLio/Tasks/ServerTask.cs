/*
 * Runs chains of server tasks as simple state machines. Each ServerTask moves itself from Active
 * to Success or Failure, often from a callback, and links to the task to run next for each
 * outcome. ServerTaskMachine starts the first task added, then advances along those links on each
 * Update, with all tasks sharing one metadata dictionary. When a finished task has no follow-up,
 * the machine records the overall result and invokes its finish callback. ServerTaskMachineRunner
 * is a persistent Unity object that updates every registered machine each frame and drops those
 * whose result is determined.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using P31RestKit;

namespace MelriLor.FenbeLio.Tasks
{
    public abstract class ServerTask
    {
        public enum State
        {
            Inactive,
            Active,
            Success,
            Failure
        }
        /// <summary>
        /// Subclasses set Success or Failure, either in Start or later from a callback, to hand
        /// control back to the machine.
        /// </summary>
        protected State m_currentState = State.Inactive;

        protected ServerTask()
        {

        }

        /// <summary>
        /// A null link ends the chain, and the machine then takes this task's final state as the
        /// overall result.
        /// </summary>
        public ServerTask OnSuccess { get; set; }
        public ServerTask OnFailure { get; set; }
        public State CurrentState { 
            get {return m_currentState;}
            protected set { m_currentState = value; }
        }

        /// <summary>
        /// Overrides must call base first, since it sets Active and would overwrite any Success or
        /// Failure set earlier in the override.
        /// </summary>
        public virtual void Start(ServerTaskMachine runner)
        {
            m_currentState = State.Active;
        }

        public virtual void Update(ServerTaskMachine runner)
        {

        }

        public virtual void Finish(ServerTaskMachine runner)
        {
            m_currentState = State.Inactive;
        }
    }

    // the task machine works with a dictionary metadata attached to itself.
    // this metadata can be dealt with before it goes into the machine, or left to the start and end methods of the tasks involved
    // the tasks in the machine should have no knowledge of each other, and just work with this dictionary
    // in most cases, one task should accept input, and the next should handle the output by doing something with it
    public class ServerTaskMachine
    {
        public enum Result
        {
            Success,
            Failure,
            Undetermined,
        }

        public Result TaskResult { get; private set; }
        public Dictionary<string, object> MachineMetaData { get; private set; }
        public RequestStatus RelevantRequestStatus { get; set; }

        private List<ServerTask> m_allTasks = new List<ServerTask>();
        private ServerTask m_firstTask = null;
        private ServerTask m_currentTask = null;

        private Action<ServerTaskMachine> m_onFinished;

        public ServerTaskMachine()
        {
        }

        /// <summary>
        /// At least one task must be added first, because the first task is started here. Passing
        /// systemRun false leaves calling Update to the caller.
        /// </summary>
        public void Begin(Action<ServerTaskMachine> taskMachineResult, Dictionary<string, object> machineMetaData, bool systemRun = true)
        {
            m_onFinished = taskMachineResult;
            TaskResult = Result.Undetermined;
            // A null dictionary is replaced with an empty one, so tasks can always read and write
            // it.
            MachineMetaData = machineMetaData??new Dictionary<string, object>();

            m_firstTask.Start(this);
            m_currentTask = m_firstTask;

            if (systemRun)
                ServerTaskMachineRunner.Instance.RunTaskMachine(this);
        }

        // add an arbitrary task to the task machine
        public void AddServerTask(ServerTask task)
        {
            if(m_firstTask==null)
            {
                m_firstTask = task;
            }

            m_allTasks.Add(task);
        }

        // add several tasks at once. the first one becomes the starting task if none was set yet
        public void AddServerTasks(params ServerTask[] tasks)
        {
            if (m_firstTask == null && tasks.Length > 0)
            {
                m_firstTask = tasks[0];
            }

            m_allTasks.AddRange(tasks);
        }

        public void AddLinearSuccessServerTasks(params ServerTask[] tasks)
        {
            AddServerTasks(tasks);

            // Links success only: for A, B, C this points A to B and B to C. C ends the chain, and
            // failure links stay as they were.
            for(int taskIndex = 0; taskIndex < tasks.Length-1; ++taskIndex)
            {
                // set up the success of the current task with the next task
                var task = tasks[taskIndex];
                task.OnSuccess = tasks[taskIndex + 1];
            }
        }

        public void LinkServerTask(ServerTask source, ServerTask success, ServerTask failure)
        {
            source.OnSuccess = success;
            source.OnFailure = failure;
        }

        public void Update()
        {
            if (m_currentTask != null)
            {
                ServerTask nextTask = null;
                if (m_currentTask.CurrentState == ServerTask.State.Active)
                {
                    m_currentTask.Update(this);
                }
                // Checked again after Update, so a task that finished in its Start or in this
                // Update is handled on the same tick.
                if (m_currentTask.CurrentState == ServerTask.State.Failure || m_currentTask.CurrentState == ServerTask.State.Success)
                {
                    nextTask = m_currentTask.CurrentState == ServerTask.State.Failure ? m_currentTask.OnFailure : m_currentTask.OnSuccess;
                    
                    // The result is set only when the chain ends; a task with a follow-up leaves
                    // it Undetermined.
                    if (nextTask == null)
                        TaskResult = m_currentTask.CurrentState == ServerTask.State.Failure ? Result.Failure : Result.Success;

                    m_currentTask.Finish(this);
                    m_currentTask = null;
                }

                if(nextTask!=null)
                {
                    m_currentTask = nextTask;
                    m_currentTask.Start(this);
                }

                // Fires once, on the tick the chain ends, since the outer check skips later ticks
                // once the current task is null.
                if (m_currentTask == null && m_onFinished!=null)
                {
                    m_onFinished(this);
                }
            }
        }
    }

    public class ServerTaskMachineRunner : MonoBehaviour
    {
        private static ServerTaskMachineRunner s_instance = null;
        /// <summary>
        /// Finds an existing runner or creates one, and keeps it across scene loads.
        /// </summary>
        public static ServerTaskMachineRunner Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<ServerTaskMachineRunner>();
                    if (s_instance == null)
                    {
                        var obj = new GameObject("Server Task Machine Runner");
                        s_instance = obj.AddComponent<ServerTaskMachineRunner>();
                    }
                    DontDestroyOnLoad(s_instance.gameObject);
                }
                return s_instance;
            }
        }

        private static System.Predicate<ServerTaskMachine> s_isDonePred = (stm)=> {return stm.TaskResult != ServerTaskMachine.Result.Undetermined;};

        private List<ServerTaskMachine> m_machines = new List<ServerTaskMachine>();
        public void RunTaskMachine(ServerTaskMachine machine)
        {
            m_machines.Add(machine);
        }

        public void Update()
        {
            bool machine_finished = false;
            // A machine is removed only once its TaskResult is determined, which happens in the
            // same Update that ends its chain.
            for(int i = 0; i < m_machines.Count; ++i)
            {
                m_machines[i].Update();
                machine_finished |= m_machines[i].TaskResult != ServerTaskMachine.Result.Undetermined;
            }

            if(machine_finished)
                m_machines.RemoveAll(s_isDonePred);
        }
    }
}
