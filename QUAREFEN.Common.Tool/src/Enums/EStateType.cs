namespace QUAREFEN.Common.Tool.Enums
{
    /// <summary>
    /// State of a pipeline link reported to PipelineLink's state handler.
    /// </summary>
    public enum EStateType
    {
        LINK_SUCCESS,
        LINK_FAIL,
        PIPELINE_HAS_SHUT
    }
}
