/*
 * Utility methods for graphs stored as a dictionary from an int node to a list of int neighbour
 * nodes. DictionaryExtensions copies such a graph, returns its keys in random order and finds
 * which keys list a given node. GraphHelper tests whether one node can be reached from another and
 * deletes a node together with every edge that points to it. No method keeps state between calls.
 * DeleteNode is the only one that changes the graph it is given, and DeepCopy gives callers lists
 * they can change without touching the original's.
 */
using System.Collections.Generic;
using System.Linq;
/// <summary>
/// DictExtensions
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Builds a new dictionary with the same keys, where each value is a fresh List&lt;int&gt;
    /// holding the same ints, so adding or removing neighbours in the copy leaves the original's
    /// lists unchanged.
    /// </summary>
    public static Dictionary<int, List<int>> DeepCopy(this Dictionary<int, List<int>> original)
            {
                    return original.ToDictionary(
                                    entry => entry.Key,
                                                        entry => new List<int>(entry.Value)
                                                                        );
                        }
    /// <summary>
    /// Returns every key exactly once in random order. With zero or one key the loop never runs,
    /// and the list comes back in the dictionary's own key order. A new System.Random is created on
    /// each call.
    /// </summary>
    public static List<int> GetShuffledKeys(Dictionary<int, List<int>> dictionary)
                            {
                                // Convert the dictionary's keys to a list
                                        List<int> keys = dictionary.Keys.ToList();

                                        // Use a Fisher-Yates shuffle to randomize the order
                                        var rng = new System.Random();
                                        int n = keys.Count;
                                        while (n > 1)
                                            {
                                                    n--;
                                                            // Each pass picks k from 0 to n inclusive and swaps
                                                            // that key into slot n, fixing the list from the end
                                                            // backwards. For keys [a,b,c], the first pass fills
                                                            // slot 2 from any of the three, and the second fills
                                                            // slot 1 from slot 0 or 1.
                                                            int k = rng.Next(n + 1);
                                                                    int value = keys[k];
                                                                            keys[k] = keys[n];
                                                                                    keys[n] = value;
                                                                                        }

                                        return keys;
                                    }
    /// <summary>
    /// Collects, in dictionary enumeration order, every key whose list contains value. A key is
    /// added once even if value appears several times in its list, and an empty result means no
    /// list holds it.
    /// </summary>
    public static List<int> GetKeysWithValue(this Dictionary<int, List<int>> dictionary, int value)
        {
                        List<int> result = new List<int>();

                                foreach (var kvp in dictionary)
                                {
                                            if (kvp.Value.Contains(value))
                                            {
                                                            result.Add(kvp.Key);
                                                        }
                                        }

                                        return result;
                                }
}
/// <summary>
/// GraphHelper
/// </summary>
public static class GraphHelper
{
        /// <summary>
        /// Returns true as soon as nodeToFind is dequeued, which happens at once when startNode
        /// equals nodeToFind, even if startNode is not a key in graph. Nodes that appear only as
        /// neighbours, with no key of their own, are still dequeued and compared but have no edges
        /// to follow.
        /// </summary>
        public static bool BreadthFirstSearch(Dictionary<int, List<int>> graph, int startNode, int nodeToFind)
        {
                        // Keep track of visited nodes to avoid infinite loops
                                List<int> visitedNodes = new List<int>();
                                        // Queue for BFS
                                                Queue<int> queue = new Queue<int>();
                                                        queue.Enqueue(startNode);

                                                                while (queue.Count > 0)
                                                                {
                                                                            int currentNode = queue.Dequeue();

                                                                                    if (currentNode == nodeToFind)
                                                                                        {
                                                                                                        return true;
                                                                                                    }

                                                                                                            // A node can be enqueued more than once before it is
                                                                                                            // first dequeued. This check skips the later copies,
                                                                                                            // so each node's neighbours are expanded at most
                                                                                                            // once and cycles end.
                                                                                                            if (!visitedNodes.Contains(currentNode))
                                                                                                            {
                                                                                                                            visitedNodes.Add(currentNode);

                                                                                                                            // Get neighbors and enqueue them for further exploration
                                                                                                                                    if (graph.ContainsKey(currentNode))
                                                                                                                                    {
                                                                                                                                                    List<int> neighbors = graph[currentNode];
                                                                                                                                                                    foreach (int neighbor in neighbors)
                                                                                                                                                                    {
                                                                                                                                                                                        if (!visitedNodes.Contains(neighbor))
                                                                                                                                                                                        {
                                                                                                                                                                                                                queue.Enqueue(neighbor);
                                                                                                                                                                                                            }
                                                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                        }
                                                                                                        }

                                                                                        // Node not found
                                                                                                return false;
        }
        /// <summary>
        /// Removes node's own entry if present, then strips node from every remaining neighbour
        /// list, so no edge to it is left. Deleting a node that is absent from both the keys and
        /// the lists leaves graph unchanged.
        /// </summary>
        public static void DeleteNode(Dictionary<int, List<int>> graph, int node)
        {
             
                    // Remove node from dictionary keys
                            if (graph.ContainsKey(node))
                            {
                                        graph.Remove(node);
                                    }

                                            // Remove node from all value lists
                                                    foreach (var key in graph.Keys.ToList())
                                                    {
                                                                // RemoveAll also deletes repeated entries, so with
                                                                // node 3 the list [3,5,3] becomes [5].
                                                                graph[key].RemoveAll(x => x == node);
                                                            }
             
        }
}
