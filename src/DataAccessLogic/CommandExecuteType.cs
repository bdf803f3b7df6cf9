/*
 * Names the kinds of command execution: no result, a reader, a single value, or a DataSet.
 */
namespace BRIMEBEX.DataAccessLogic
{
    public enum CommandExecuteType
    {
        NonQueryCommand,
        ReaderCommand,
        ScalarCommand,
        DataSetCommand
    };
}
