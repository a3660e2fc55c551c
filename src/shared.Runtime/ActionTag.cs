// Actions shown on the context button prompts; the prompt label is the Lang key of the name
public enum ActionTag
{
    none,
    toGrab,
    toDrop,
    toThrow,
    toTalk,
    toSink,
    toRise,
    toDive,
    toHarvest
}
