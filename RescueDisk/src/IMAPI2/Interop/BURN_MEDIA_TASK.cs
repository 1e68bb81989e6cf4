/*
 * Names two burn stages, with implicit values 0 (file system) and 1 (writing).
 */
namespace IMAPI2.Interop
{
    public enum BURN_MEDIA_TASK
    {
        BURN_MEDIA_TASK_FILE_SYSTEM,
        BURN_MEDIA_TASK_WRITING
    }
}
