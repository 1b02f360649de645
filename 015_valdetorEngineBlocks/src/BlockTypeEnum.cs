namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// An Enumberable that holds the different Block Types.
    /// To add new block types to the Enumeration add a new enumeration with + 1 or manually add a number.
    /// </summary>
    public enum BlockTypeEnum
    {
        /// <summary>
        /// A plain pass-through block, such as the output block of a main notebook; stored
        /// under the buffer block type (BlockRepository.BufferBlock)
        /// </summary>
        BaseBlock = 6,
        /// <summary>
        /// A Filter block
        /// </summary>
        Filter = 1,
        /// <summary>
        /// A Calculator block
        /// </summary>
        Calculator,
        /// <summary>
        /// A Dashboard block
        /// </summary>
        Dashboard,

        /// <summary>
        /// An Alert Block
        /// </summary>
        AlertBlock = 7,

        /// <summary>
        /// A process map test calculator block
        /// </summary>
        ProcessMapTestCalculator = 9,
    }
}
