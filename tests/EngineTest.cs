using System;
using UnityEngine;

namespace Tests
{
    /// <summary>Every test starts from an empty engine: no objects, time 0, no input, no listeners.</summary>
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// Reset here and again on dispose, so state left by an earlier test never reaches this
        /// one.
        /// </summary>
        protected EngineTest() { EngineLoop.Reset(); }
        public void Dispose() { EngineLoop.Reset(); }
    }
}
