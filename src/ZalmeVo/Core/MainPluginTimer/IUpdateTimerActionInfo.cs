namespace ZalmeVo.Core.MainPluginTimer
{
    /// <summary>
    /// Where a timed action keeps its interval, last run and execute-now flag.
    /// </summary>
    public interface IUpdateTimerActionInfo
    {
        bool CanExecute();
        TimerActionInfo GetTimerActionInfo();
        void UpdateLastActionExecution();
        void SetExecuteNow(bool executeNow);
    }
}
