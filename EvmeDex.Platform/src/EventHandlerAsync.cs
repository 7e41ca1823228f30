/*
 * Event handler delegates that return a Task, so that a raiser can await each handler.
 */
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform
{
    public delegate Task EventHandlerAsync(object sender, EventArgs e);
    public delegate Task EventHandlerAsync<TEventArgs>(object sender, TEventArgs e);
}
