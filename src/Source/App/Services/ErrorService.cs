/*
 * Lazily creates one ErrorAnalyticsErrorService on the first access to Instance and returns that
 * same object on every later access.
 */
namespace alsanor.switchcraft
{
    public static class ErrorService
    {
        static IErrorService _instance;

        public static IErrorService Instance
        {
            get { return _instance ?? (_instance = CreateInternal()); }
        }

        static IErrorService CreateInternal()
        {
            return new ErrorAnalyticsErrorService();
        }
    }
}
