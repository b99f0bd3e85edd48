/*
 * Concrete timer trigger exposing TimerTrigger's constructor publicly, with a default tick
 * interval of one second instead of ten.
 */
namespace RateUs.RateUsTriggers;

public class RateUsEventTimerTrigger : TimerTrigger {
    public RateUsEventTimerTrigger(int id, string name, int targetSeconds, int secondsInterval = 1) : base(id, name, targetSeconds,
                                                                                                           secondsInterval) { }
}
