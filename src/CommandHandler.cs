/*
 * Abstract command with one Handle entry point. RunSession lets a long SDK call report progress
 * through a callback and passes each report on to DataManager.
 */
using System;

namespace OlbConnector
{
    abstract class CommandHandler
    {
        public abstract void Handle();

        // Sends Started, a Progress per file and Completed with the final counts.
        protected static void RunSession(DataManager dataManager, Action<Action<long, long>> session)
        {
            // Both counts stay 0 if the session never calls back, so Completed then reports 0 of
            // 0.
            long processed = 0, total = 0;
            dataManager.SendSessionEvent(SessionProgress.Started, processed, total);
            session((p, t) =>
            {
                processed = p;
                total = t;
                dataManager.SendSessionEvent(SessionProgress.Progress, p, t);
            });
            dataManager.SendSessionEvent(SessionProgress.Completed, processed, total);
        }
    }
}
