/*
 * Starts an async function on the thread pool and returns without waiting for it.
 */
using System;
using System.Threading.Tasks;

namespace brirelio.Next.Threading.Tasks
{
    public static class TaskHelper
    {
        public static void Run(Func<Task> function)
        {
            Task.Run(function);
        }
    }
}
