/*
 * Concrete event-counter trigger that adds only a public constructor to EventCounterTrigger.
 */
namespace RateUs.RateUsTriggers;

public class RateUsEventCounterTrigger : EventCounterTrigger {
    public RateUsEventCounterTrigger(int id, string name, int targetEventCount) : base(id, name, targetEventCount) { }
}
