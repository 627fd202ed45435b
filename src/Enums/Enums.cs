/*
 * Lists four data operations; the adapter methods use Insert, Update and Delete.
 */
namespace EM.DataAccess.Enums
{
    public enum CommandEnum
    {
        Select,
        Insert,
        Update,
        Delete
    }
}
