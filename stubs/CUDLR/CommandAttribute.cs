// Stand-in for CUDLR's console command attribute (CUDLR.CommandAttribute): the project only holds it in
// a queued-command struct and reads no member of it.
using System;

namespace CUDLR
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }
}
