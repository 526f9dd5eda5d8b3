/*
 * Relays a progress percentage through one static event: any caller of CallProgressEvent reaches
 * every handler attached to ProgressEvent.
 */
using Mibelix.Banco;

namespace Mibelix.Banco.Send
{
    public static class clsEvents
    {
        public delegate void ProgressEventDel(int prozent);
        public static event ProgressEventDel ProgressEvent;

        public static void CallProgressEvent(int prozent)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(prozent);   
            }
        }
    }

}
