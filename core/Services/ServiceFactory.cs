/*
 * Makes a new service through its parameterless constructor; each call returns a new instance.
 */
namespace MelraDex.Core.Services
{
    public static class ServiceFactory
    {
        public static T CreateService<T>() where T : ServiceBase, new()
        {
            return new T();
        }
    }
}
