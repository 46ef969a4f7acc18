using ChuckCore.Model.Results;

namespace ChuckCore.Perform
{
    /// <summary>
    /// The steps of a scan and of the group actions, as reported by ActionStarted and
    /// ActionFinished.
    /// </summary>
    public enum ActionStep
    {
        COMPLETE_PROCESS,
        SCANNING_FOR_SYSTEM_INFOS,
        SCANNING_FOR_DRIVES,
        READING_DISK_INFORMATION,
        SCANNING_FOR_FILES,
        SCANNING_FOR_DIRECTORIES,
        SCANNING_FOR_FILE_CONTENT,
        SCANNING_FOR_REGISTRY_KEYS,
        SCANNING_FOR_REGISTRY_DATA,
        CREATING_BACKUP,
        DELETING_FILES,
        REPLACING_FILE_CONTENTS,
        CHANGING_REGISTRY_VALUES
    }

    public delegate void ActionStepChanged(ActionStep actionStep);

    public delegate void WashAndGoResultsCreated(WgoResults results);
}
