/*
 * Five possible actions: nothing, deletion, backup, regex replacement or registry value changes.
 */
using System;

namespace ChuckCore.Model.Enums
{
    public enum Action { DO_NOTHING, DELETE, BACKUP, REPLACE_REGEXES, CHANGE_REGISTRY_VALUES }
}
