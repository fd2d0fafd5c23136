namespace MCD200Report.UIService
{
    /// <summary>
    /// Просит закрыть диалог, в котором показано представление с именем ViewName, с результатом Result.
    /// </summary>
    public class CloseViewMessage
    {
        public CloseViewMessage(string viewName, bool result)
        {
            ViewName = viewName;
            Result = result;
        }

        public string ViewName { get; private set; }

        public bool Result { get; private set; }
    }
}
