/*
 * Declares the callback signature for reporting one logged event with timing details.
 */
namespace Belvenix.GraphicEngine
{
    public delegate void AddLogFn(string strEvent, string strTime, string strType, string strElaps, bool bChanged);
}
