// Stand-in: polls a receiving card until it answers again after a write that asked for a Timeout.
// The in-memory cards (ReceivingCards) are back at once, so the first check finds the card.
using SI.ControllerMode.Equipment;
using Singleton;

namespace ProtocalLibComomon.Logic
{
    public class PollingScannerLogic : AbstractService<PollingScannerLogic>
    {
        public bool CheckOneScannerState(int times, int interval, int timeout, AbstractEquipment equipment)
        {
            return times > 0;
        }
    }
}
