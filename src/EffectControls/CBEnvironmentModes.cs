namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// The items of ComboBox_EnvMode, in their order: each value is the item's index and the
    /// RFX_ENVIRONMENT value the device takes.
    /// </summary>
    public enum CBEnvironmentModes
    {
        None,
        Generic,
        PaddedCell,
        Room,
        Bathroom,
        LivingRoom,
        StoneRoom,
        Auditorium,
        ConcertHall,
        Cave,
        Arena,
        Hangar,
        CarpetedHallway,
        Hallway,
        StoneCorridor,
        Alley,
        Forest,
        City,
        Mountains,
        Quarry,
        Plain,
        ParkingLot,
        SewerPipe,
        Underwater,
        Drugged,
        Dizzy,
        Psychotic,
        Karaoke
    }
}
