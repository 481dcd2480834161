// Stand-in for UnityEngine.InputSystem (Input System): interactive rebinding, completed when a caller actuates a control path.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) => new RebindingOperation(action, bindingIndex);

        public sealed class RebindingOperation : IDisposable
        {
            private static readonly List<RebindingOperation> running = new List<RebindingOperation>();
            private string cancelPath;
            private readonly int bindingIndex;
            private Action<RebindingOperation> onComplete, onCancel;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            public InputAction action { get; }

            public RebindingOperation WithCancelingThrough(string path)
            {
                cancelPath = path;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                // Starts even while the action is enabled; Input System's Start throws
                // InvalidOperationException in that case.
                running.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (running.Remove(this)) onCancel?.Invoke(this);
            }

            public void Dispose() => running.Remove(this);

            /// <summary>Host entry: the control at this path (e.g. "&lt;Keyboard&gt;/q") is actuated while rebinds are waiting.</summary>
            public static void Actuate(string controlPath)
            {
                // Rebinds finish only through this host call, not from device input events as in
                // the Input System.
                foreach (var op in running.ToArray())
                {
                    if (op.cancelPath == controlPath) op.Cancel();
                    else
                    {
                        running.Remove(op);
                        op.action.ApplyBindingOverride(Math.Max(op.bindingIndex, 0), controlPath);
                        op.onComplete?.Invoke(op);
                    }
                }
            }
        }
    }
}
