/*
 * Builds the source text of nested C# static classes from slash-separated paths. Each segment
 * before the last becomes a nested class, and the last segment becomes a string constant. Add
 * routes a path down the tree and creates a child node the first time a segment appears. Write
 * renders the node and then recurses into its children. Only the node constructed with a non-empty
 * namespace wraps its output in a namespace block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fox.Extensions;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class AudioClipLibHelper
    {
        private List<string> _rootObjects;
        private Dictionary<string, AudioClipLibHelper> _subClasses;
        private string _rootName;

        private bool _isTopMostNode;
        private string _nameSpace;

        public AudioClipLibHelper(string root, string rootNameSpace = null)
        {
            _nameSpace = rootNameSpace;
            // Only the root node gets a namespace, so it alone emits the surrounding namespace
            // braces.
            _isTopMostNode = !string.IsNullOrEmpty(rootNameSpace);
            _rootName = root;
            _rootObjects = new List<string>();
            _subClasses = new Dictionary<string, AudioClipLibHelper>();
        }

        public AudioClipLibHelper Add(string path)
        {
            if (path.Contains("/"))
            {
                var firstSlash = path.Split('/').First();
                // For "Game/Ui/Click", firstSlash is "Game" and leftOver is "Ui/Click", which the
                // child then splits again.
                var leftOver = path.Replace(firstSlash + "/", "");
                if (!_subClasses.ContainsKey(firstSlash))
                {
                    // Child nodes are created without a namespace, so they never open a namespace
                    // block of their own.
                    _subClasses[firstSlash] = new AudioClipLibHelper(firstSlash);
                }

                _subClasses[firstSlash].Add(leftOver);
            }
            else
            {
                _rootObjects.Add(path);
            }

            // Returns this so Add calls can be chained.
            return this;
        }

        public string Write()
        {
            var builder = new StringBuilder();
            if (_isTopMostNode)
            {
                builder.AppendLineFormat("namespace {0}{{", _nameSpace);
            }

            builder.AppendLine(@"  public static class {className}  {".Replace("{className}", _rootName));
            foreach (var rootObject in _rootObjects)
            {
                // nameof makes each constant's value its own name, so "Click" yields Click =
                // "Click"; the name therefore has to be a valid C# identifier.
                builder.AppendLineFormat(@"public const string {0} = nameof({0});", rootObject);
            }

            foreach (var subClass in _subClasses)
            {
                builder.AppendLine(subClass.Value.Write());
            }

            builder.AppendLine("}");

            if (_isTopMostNode)
            {
                builder.AppendLine("}");
            }

            return builder.ToString();
        }
    }
}
