/*
 * Four undo status values, numbered zero to three in declared order.
 */
using System.Windows;

namespace pritavo
{
    public enum eUndoStatus
    {
        UB_NULL,
        UB_UNDO,
        UB_REDO,        
        UB_ALL,
    }
}
