namespace Facebook.Unity.Mobile.Android
{
    /// <summary>
    /// Android java class wrapper interface.
    /// </summary>
    internal interface IAndroidJavaClass
    {
        /// <summary>
        /// Call a static method on the Java class.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <typeparam name="T">Return type.</typeparam>
        T CallStatic<T>(string methodName);

        /// <summary>
        /// Call a static method on the Java class.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="args">Arguments.</param>
        void CallStatic(string methodName, params object[] args);
    }
}
