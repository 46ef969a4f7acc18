/*
 * Boolean type with UNDEFINED as a third value beside TRUE and FALSE.
 */
namespace ChuckCore.CModel.Enums
{
    public enum ThreeStateBoolean { TRUE, FALSE, UNDEFINED }
}
