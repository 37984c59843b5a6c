/*
 * Stores a set of phrases as a character tree for exact whole-phrase lookup, lowercasing both
 * added and queried phrases unless built case-sensitive. Each node keeps its children in a
 * SortedList keyed by character and a flag marking where some added phrase ends, so a stored
 * prefix only matches if it was itself added.
 */
using System.Collections.Generic;

public class Trie
{
    private class TrieNode
    {
        public readonly char character;
        public bool isTerminal { get; private set; }
        public readonly SortedList<char, TrieNode> next;

        public TrieNode(char c, bool isTerminal, int capacity = 32)
        {
            character = c;
            this.isTerminal = isTerminal;
            this.next = new SortedList<char, TrieNode>(capacity);
        }

        public TrieNode GetOrAdd(char c, bool isTerminal)
        {
            TrieNode trieNode;
            if (!next.TryGetValue(c, out trieNode))
            {
                trieNode = new TrieNode(c, isTerminal);
                next.Add(c, trieNode);
            }
            // OR-ing keeps a flag set by an earlier phrase, and lets a later shorter phrase mark
            // an existing node: adding "cat" then "ca" marks the 'a' node.
            trieNode.isTerminal |= isTerminal;
            return trieNode;
        }
    }

    private readonly TrieNode root;
    private bool caseSensitive;

    public Trie(bool caseSensitive = false)
    {
        this.root = new TrieNode('\0', false, 64);
        this.caseSensitive = caseSensitive;
    }

    public void AddPhrase(string phrase)
    {
        if (!this.caseSensitive)
        {
            phrase = phrase.ToLower();
        }
        var iterNode = root;
        for (int i = 0; i < phrase.Length; ++i)
        {
            // An empty phrase never enters the loop, so it adds nothing.
            var isTerminalNode = i == (phrase.Length - 1);
            TrieNode child = iterNode.GetOrAdd(phrase[i], isTerminalNode);
            iterNode = child;
        }
    }

    public bool Matches(string phrase)
    {
        if (!this.caseSensitive)
        {
            phrase = phrase.ToLower();
        }
        var iterNode = root;
        for (int i = 0; i < phrase.Length; ++i)
        {
            // On a missing character TryGetValue leaves iterNode null, but the method returns
            // before using it.
            if (iterNode.next.TryGetValue(phrase[i], out iterNode) == false)
            {
                return false;
            }
        }
        // A full path is not enough: with only "cat" added, "ca" reaches a node but returns false;
        // an empty phrase checks the root, which is never marked, so it is false.
        return iterNode.isTerminal;
    }
}
