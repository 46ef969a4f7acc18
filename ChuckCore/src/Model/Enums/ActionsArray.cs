/*
 * Lists five Action values in a fixed order, in a public static field that is not readonly.
 */
namespace ChuckCore.Model.Enums
{
    public static class ActionsArray
    {
        /// <summary>
        /// Action resolves to the type in this namespace, because the file imports no namespace
        /// that also declares one.
        /// </summary>
        public static Action[] AllActions = new[]
                                                {
                                                    Action.DO_NOTHING,
                                                    Action.BACKUP,
                                                    Action.DELETE,
                                                    Action.REPLACE_REGEXES,
                                                    Action.CHANGE_REGISTRY_VALUES
                                                };
    }
}
