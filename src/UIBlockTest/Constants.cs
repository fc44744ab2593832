/*
 * Holds the tag that marks UI elements which block world clicks.
 */
namespace UIBlockTest
{
    public static class Constants
    {
        public const string BLOCK_TAG = "BlockUI";
    }
}
