namespace ModelComponent
{
    /// <summary>
    /// A component that uses the logsums of a tour mode choice model.
    /// </summary>
    public interface ILogsumUser
    {
        /// <summary>
        /// The mode choice model whose logsums the component uses.
        /// </summary>
        TourModeChoiceLogit TourModeChoiceLogsum { get; set; }
    }
}
