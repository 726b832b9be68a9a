// Stand-in for the game's navigation graphs (RoR2.Navigation.NodeGraph, MapNodeGroup, HullMask,
// NodeFlags): a list of nodes with positions, flags and the hulls that fit, searched by distance.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Navigation
{
    public static class MapNodeGroup
    {
        public enum GraphType
        {
            Ground,
            Air,
        }
    }

    [Flags]
    public enum HullMask
    {
        Human = 1,
        Golem = 2,
    }

    [Flags]
    public enum NodeFlags
    {
        None = 0,
        NoCharacterSpawn = 1,
    }

    public class NodeGraph : UnityEngine.Object
    {
        public struct NodeIndex
        {
            public readonly int nodeIndex;

            public NodeIndex(int nodeIndex)
            {
                this.nodeIndex = nodeIndex;
            }
        }

        private struct Node
        {
            public Vector3 position;
            public NodeFlags flags;
            public HullMask hulls;
        }

        private readonly List<Node> nodes = new List<Node>();

        internal void AddNode(Vector3 position, NodeFlags flags, HullMask hulls)
        {
            nodes.Add(new Node { position = position, flags = flags, hulls = hulls });
        }

        public List<NodeIndex> FindNodesInRange(Vector3 position, float minRange, float maxRange, HullMask hullMask)
        {
            return FindNodesInRangeWithFlagConditions(position, minRange, maxRange, hullMask, NodeFlags.None, NodeFlags.None, false);
        }

        // Nodes between minRange and maxRange that fit the hull and carry no forbidden flag. The
        // callers require no flags and ask for no overhead check.
        public List<NodeIndex> FindNodesInRangeWithFlagConditions(Vector3 position, float minRange, float maxRange, HullMask hullMask,
            NodeFlags requiredFlags, NodeFlags forbiddenFlags, bool preventOverhead)
        {
            var found = new List<NodeIndex>();
            for (int i = 0; i < nodes.Count; i++)
            {
                Node node = nodes[i];
                float distance = (node.position - position).magnitude;
                if (distance >= minRange && distance <= maxRange && (node.hulls & hullMask) == hullMask && (node.flags & forbiddenFlags) == 0)
                {
                    found.Add(new NodeIndex(i));
                }
            }
            return found;
        }

        public bool GetNodePosition(NodeIndex index, out Vector3 position)
        {
            position = nodes[index.nodeIndex].position;
            return true;
        }
    }
}
