// Stand-in for Microsoft.Office.Core: the command bars of Outlook's windows, kept in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition { msoBarTop = 1 }

    public enum MsoBarProtection { msoBarNoProtection = 0, msoBarNoCustomize = 1 }

    public enum MsoControlType { msoControlButton = 1 }

    public delegate void _CommandBarsEvents_OnUpdateEventHandler();

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();
        private readonly object parent;

        public CommandBars(object parent, params string[] names)
        {
            this.parent = parent;
            foreach (string name in names)
                Add(name, MsoBarPosition.msoBarTop, Type.Missing, false);
        }

        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;

        /// <summary>A name that no bar has throws, as in Outlook.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                // Index is cast to a name here, so a number fails, whereas Office also takes a
                // 1-based number.
                CommandBar bar = bars.Find(b => b.Name == (string)Index);
                if (bar == null)
                    throw new ArgumentException("No command bar named " + Index);
                return bar;
            }
        }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar { Name = (string)Name, Parent = parent };
            bars.Add(bar);
            return bar;
        }

        /// <summary>The host's part: a context menu is about to show.</summary>
        public void RaiseOnUpdate()
        {
            OnUpdate?.Invoke();
        }
    }

    public class CommandBar
    {
        public string Name { get; set; }
        public object Parent { get; set; }
        public bool Visible { get; set; }
        public MsoBarProtection Protection { get; set; }
        public CommandBarControls Controls { get; }

        public CommandBar()
        {
            Controls = new CommandBarControls(this);
        }
    }

    public class CommandBarControls
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();
        private readonly CommandBar parent;

        internal CommandBarControls(CommandBar parent)
        {
            this.parent = parent;
        }

        public int Count
        {
            get { return controls.Count; }
        }

        /// <summary>1-based, as in Office.</summary>
        public CommandBarControl this[object Index]
        {
            get { return controls[(int)Index - 1]; }
        }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Type, Id, Parameter, Before and Temporary are all ignored, so each control is an
            // enabled button added last; Office builds the control kind that Type names and
            // inserts it before the position Before gives.
            CommandBarControl control = new CommandBarButton { Parent = parent, Enabled = true };
            controls.Add(control);
            return control;
        }
    }

    public class CommandBarControl
    {
        public string Caption { get; set; }
        public bool Enabled { get; set; }
        public CommandBar Parent { get; set; }
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>The user's click: a disabled button does nothing.</summary>
        public void Execute()
        {
            bool cancel = false;
            if (Enabled && Click != null)
                Click(this, ref cancel);
        }
    }
}
