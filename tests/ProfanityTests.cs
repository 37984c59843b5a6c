using Xunit;

public class ProfanityTests
{
	[Fact]
	public void TrieMatchesAddedPhrasesIgnoringCase()
	{
		Trie trie = new Trie(false);
		trie.AddPhrase("darn");
		Assert.True(trie.Matches("DARN"));
		Assert.False(trie.Matches("dar"));
		Assert.False(trie.Matches("clean"));
	}
}
