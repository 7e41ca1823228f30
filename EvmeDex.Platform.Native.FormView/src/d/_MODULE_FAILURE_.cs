/*
 * Exception types for reporting that a module failed to load, one of which also carries a second
 * exception raised while the first was being handled. Also a single stack of EventHandler
 * delegates that runs, under a shared lock, when the app domain unloads or the process exits.
 * AddHandler pushes handlers, and they run newest first because a Stack enumerates from its top.
 */
namespace d
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Threading;

    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// Deserialization constructor; it restores only the state the base Exception saved.
        /// </summary>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Keeps the primary failure in InnerException and the exception raised while handling it in
    /// NestedException, and prints both.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        private Exception _nestedException;

        /// <summary>
        /// Reads back the "NestedException" entry that GetObjectData writes; the two names must
        /// stay the same or deserialization cannot find the value.
        /// </summary>
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            string name = "NestedException";
            Type type = typeof(Exception);
            this.NestedException = (Exception) info.GetValue(name, type);
            GC.KeepAlive(this);
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return this._nestedException;
            }
            set
            {
                this._nestedException = value;
            }
        }

        public override string ToString()
        {
            object[] objArray;
            string str;
            string str2;
            // A missing inner or nested exception becomes an empty string, so its section still
            // prints but stays empty between its start and end markers.
            if (this.InnerException != null)
            {
                str2 = this.InnerException.ToString();
            }
            else
            {
                str2 = string.Empty;
            }
            if (this.NestedException != null)
            {
                str = this.NestedException.ToString();
            }
            else
            {
                str = string.Empty;
            }
            // GetType gives the runtime type, so a subclass prints its own name as {0}; a null
            // Message becomes empty for {1}, and {2} and {3} hold the primary and nested texts.
            objArray = new object[] { base.GetType(), this.Message ?? string.Empty, str2 ?? string.Empty, str ?? string.Empty };
            string str3 = string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", objArray);
            GC.KeepAlive(this);
            return str3;
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, then the nested exception is added under type Exception,
            // so it can be read back as Exception in the deserialization constructor.
            base.GetObjectData(info, context);
            string name = "NestedException";
            Exception nestedException = this.NestedException;
            Type type = typeof(Exception);
            info.AddValue(name, nestedException, type);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// A single instance, created in the static constructor, holds EventHandler delegates that run
    /// when the domain unloads or the process exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so pushing a handler and running the
        /// stack never overlap across threads.
        /// </summary>
        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            // PrepareDelegate readies the handler's code ahead of the unload; lockTaken ensures
            // Monitor.Exit runs only when the lock was actually acquired.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance, because the instance constructor subscribes
            // to events whose handler enters this lock.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // One delegate serves both DomainUnload and ProcessExit, so whichever event fires runs
            // the whole stack.
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Handlers run while the lock is held. A handler that calls AddHandler on the same
                // thread re-enters the lock and modifies the stack during enumeration, which makes
                // the enumerator throw. A handler that throws stops the remaining handlers, and
                // the exception propagates after the lock is released.
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler) enumerator.Current)(source, arguments);
                    }
                }
                finally
                {
                    // The enumerator is disposed only if it implements IDisposable, and this still
                    // happens when a handler throws.
                    IEnumerator enumerator2 = enumerator;
                    if (enumerator2 is IDisposable)
                    {
                        IDisposable disposable = enumerator2 as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
