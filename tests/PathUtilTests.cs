/*
 * Checks that PathUtil.IsUnder matches whole path segments regardless of case, and that Normalize
 * returns null for input it cannot use.
 */
using Xunit;

namespace FolderLock.Tests
{
    public class PathUtilTests
    {
        [Fact]
        public void SubfolderInOtherCaseIsUnderButSiblingPrefixIsNot()
        {
            string data = PathUtil.Normalize("/tmp/Data/");
            Assert.True(PathUtil.IsUnder(PathUtil.Normalize("/tmp/DATA/Sub"), data));
            // Data2 begins with the text of Data but is a sibling, so a plain string-prefix match
            // would wrongly count it as under.
            Assert.False(PathUtil.IsUnder(PathUtil.Normalize("/tmp/Data2"), data));
        }

        [Fact]
        public void NullBlankAndUnusablePathsGiveNull()
        {
            Assert.Null(PathUtil.Normalize(null));
            Assert.Null(PathUtil.Normalize("  "));
            Assert.Null(PathUtil.Normalize("bad\0path"));
        }
    }
}
