/*
 * Keeps one static IControlInterface reference that any code can read or replace through
 * ServiceConfig.
 */
using ControlInterface;

namespace SharedEnv
{
  public class SharedEnvironment
  {
    /// <summary>
    /// Stays null until some caller assigns ServiceConfig.
    /// </summary>
    private static IControlInterface _ServiceConfig = null;

    public static IControlInterface ServiceConfig
    {
      get { return SharedEnvironment._ServiceConfig; }
      set { SharedEnvironment._ServiceConfig = value; }
    }
  }
}
