namespace DigitalRuby.LightningBolt
{
    //
    // Summary:
    //     Animation mode for lightning bolt
    public enum LightningBoltAnimationMode
    {
        //
        // Summary:
        //     No animation
        None = 0,
        //
        // Summary:
        //     Cycle randomly
        Random = 1,
        //
        // Summary:
        //     Loop animation
        Loop = 2,
        //
        // Summary:
        //     Go back and forth
        PingPong = 3
    }
}
