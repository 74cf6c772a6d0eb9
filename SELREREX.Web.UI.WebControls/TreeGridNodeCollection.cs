/*
 * Holds the ordered children of one tree grid node, or the top-level nodes when there is no owner
 * node. Adding or removing a node keeps its parent and owner in step, and removing a node drops
 * the rendered rows of its whole subtree. Inserts, removes and clears are logged, and the logged
 * indexes are replayed into view state on postback before each child's own state is restored by
 * position. A version counter is bumped on every change, which makes any open enumerator throw.
 * TrackViewState has to be called before changes are recorded as tracked.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Collections.Generic;

namespace SELREREX.Web.UI.WebControls
{
	public class TreeGridNodeCollection : ICollection, IEnumerable, IStateManager
	{
		private TreeGridNode owner;
		private List<TreeGridNode> list;
		/// <summary>
		/// When false, AddAt and RemoveAt leave parent and owner links alone.
		/// </summary>
		private bool updateParent;
		private int version;
        private bool isTrackingViewState;

        /// <summary>
        /// Created on first use through the Log property.
        /// </summary>
        private List<LogItem> log;
        private enum LogItemType 
        {
            Insert = 0,
            Remove = 1,
            Clear = 2
        }

        private class LogItem 
        {
            private LogItemType type;
            private int index;
            /// <summary>
            /// Only tracked entries are written by SaveViewState.
            /// </summary>
            private bool tracked;

            public LogItem(LogItemType type, int index, bool tracked)
            {
                this.type = type;
                this.index = index;
                this.tracked = tracked;
            }

            public int Index { get { return index; } }
            public bool Tracked { get { return tracked; } set { tracked = value; } }
            public LogItemType Type { get { return type; } }
        }

		public TreeGridNodeCollection()
			: this(null, true)
		{ }

		public TreeGridNodeCollection(TreeGridNode owner)
			: this(owner, true)
		{ }

		internal TreeGridNodeCollection(TreeGridNode owner, bool updateParent)
		{
			this.owner = owner;
			this.list = new List<TreeGridNode>();
			this.updateParent = updateParent;
		}

		/// <summary>
		/// Matches each unescaped path segment against Value one level at a time, and the first
		/// match wins. For the path ["a","b"] from pos 0, it finds "a", then "b" among a's
		/// children, then reaches pos 2 and returns b. It returns null if any segment has no match.
		/// </summary>
		internal TreeGridNode FindNode(string[] path, int pos)
		{
			if (pos == path.Length) {
				return this.owner;
			}
			else {
				string val = TreeGrid.UnEscape(path[pos]);
				for (int i = 0; i < this.Count; i++) {
					TreeGridNode node = this[i];
					if (node.Value == val) {
						return node.ChildNodes.FindNode(path, pos+1);
					}
				}
				return null;
			}
		}

		public void Add(TreeGridNode child)
		{
			AddAt(Count, child);
		}

		public void AddAt(int index, TreeGridNode child)
		{
			if (child == null) {
				throw new ArgumentNullException("child");
			}

			// A node keeps a single parent, so it is detached from its former list before it is
			// inserted here. A node moved further down this same list lands one slot lower, as
			// its removal shifts the later nodes up.
			if (this.updateParent) {
				int oldIndex = list.IndexOf(child);
				if (oldIndex != -1 && oldIndex < index) {
					index--;
				}
				// A grid-owned node with no parent sits in the grid's top-level Nodes list.
				if (child.Owner != null && child.Parent == null) {
					child.Owner.Nodes.Remove(child);
				}
				if (child.Parent != null) {
					child.Parent.ChildNodes.Remove(child);
				}
				// For a collection with no owner node, the child is left detached with no parent.
				if (this.owner != null) {
					child.SetParent(owner);
					child.SetOwner(this.owner.Owner);
				}
			}
			
            list.Insert(index, child);
            version++;

            // A node added after tracking starts is marked dirty so all of its state is saved,
            // because the replay on postback recreates it as an empty node.
            if (isTrackingViewState) {
                ((IStateManager)child).TrackViewState();
                child.SetDirty();
            }

            // The logged index is the adjusted one, so inserting at slot 2 records "0:2".
            Log.Add(new LogItem(LogItemType.Insert, index, isTrackingViewState));
		}

		public void Remove(TreeGridNode value)
		{
			if (value == null) {
				throw new ArgumentNullException("value");
			}
			int index = list.IndexOf(value);
            if (index != -1) {
				RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			// Walks the removed subtree with an explicit stack and detaches each node's row from
			// the grid. An invalid index throws here, before anything has changed.
			TreeGridNode node = list[index];
			TreeGridNode currentNode = node;
			Stack<TreeGridNode> stack = new Stack<TreeGridNode>();
			while (stack.Count > 0 || currentNode != null) {
				if (currentNode != null) {
					if (currentNode.Row != null && currentNode.Owner != null) {
						currentNode.Owner.RemoveRow(currentNode.Row);
						currentNode.SetRow(null);
					}

					foreach (TreeGridNode childNode in currentNode.ChildNodes) {
						stack.Push(childNode);
					}

					currentNode = null;
				}
				else {
					currentNode = stack.Pop();
				}
			}
			// Only the parent link is cleared; the node keeps its owner.
			if (this.updateParent) {
				node.SetParent(null);
			}
			list.RemoveAt(index);
			version++;
            Log.Add(new LogItem(LogItemType.Remove, index, isTrackingViewState));
		}

		public void Clear()
		{
			// Clearing an empty collection changes nothing and logs nothing.
			if (Count != 0) {
				foreach (TreeGridNode parent in list) {
					TreeGridNode node = parent;
					// Unlike RemoveAt, this clears the parent link whatever updateParent is.
					parent.SetParent(null);

					Stack<TreeGridNode> stack = new Stack<TreeGridNode>();
					while (stack.Count > 0 || node != null) {
						if (node != null) {
							if (node.Row != null && node.Owner != null) {
								node.Owner.RemoveRow(node.Row);
								node.SetRow(null);
							}

							foreach (TreeGridNode childNode in node.ChildNodes) {
								stack.Push(childNode);
							}

							node = null;
						}
						else {
							node = stack.Pop();
						}
					}
				}
				list.Clear();
				version++;
                // While tracking, the clear supersedes all earlier entries, so only a single Clear
                // entry at index 0 remains.
                if (isTrackingViewState) {
                    Log.Clear();
                }
                Log.Add(new LogItem(LogItemType.Clear, 0, isTrackingViewState));
            }
		}

		public bool Contains(TreeGridNode c)
		{
			return list.Contains(c);
		}

		public int IndexOf(TreeGridNode value)
		{
            return list.IndexOf(value);
        }

		public TreeGridNode this[int index]
		{
			get {
				return list[index];
			}
		}


		#region ICollection implementation
		public int Count
		{
			get {
				return list.Count;
			}
		}

		public void CopyTo(TreeGridNode[] nodeArray, int index)
		{
			this.list.CopyTo(nodeArray, index);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			// Only a TreeGridNode array is accepted.
			if (!(array is TreeGridNode[])) {
				throw new ArgumentException(@"TreeGridNodeCollection_InvalidArrayType");
			}
			this.list.CopyTo((TreeGridNode[]) array, index);
		}

		public bool IsSynchronized
		{
			get { return ((ICollection) this.list).IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return ((ICollection) this.list).SyncRoot; }
		}
		#endregion


		#region IEnumerable implementation
		public IEnumerator GetEnumerator()
		{
			return new TreeGridNodeCollectionEnumerator(this);
		}

		private class TreeGridNodeCollectionEnumerator : IEnumerator
		{
			private TreeGridNode currentElement;
			private int index;
			private TreeGridNodeCollection list;
			private int version;

			internal
			TreeGridNodeCollectionEnumerator(TreeGridNodeCollection list)
			{
				this.list = list;
				this.index = -1;
				this.version = list.version;
			}

			/// <summary>
			/// After the last element, index is parked at Count so that Current throws.
			/// </summary>
			public bool MoveNext()
			{
				//Version has changed
				if (this.version != list.version) {
					throw new InvalidOperationException("ListEnumVersionMismatch");
				}

				if (this.index < this.list.Count - 1) {
					this.index++;
					this.currentElement = this.list[this.index];
					return true;
				}
				else {
					this.index = this.list.Count;
					return false;
				}
			}

			public void Reset()
			{
				//Version has changed
				if (this.version != list.version) {
					throw new InvalidOperationException("ListEnumVersionMismatch");
				}
				this.currentElement = null;
				this.index = -1;
			}

			/// <summary>
			/// Throws before the first MoveNext and after the end has been reached.
			/// </summary>
			public TreeGridNode Current
			{
				get {
					if (this.index == -1) {
						//Reader hasn't been advanced even once
						throw new InvalidOperationException("ListEnumCurrentOutOfRange");
					}
					if (this.index >= this.list.Count) {
						//Reader is positioned beyond the end of the list
						throw new InvalidOperationException("ListEnumCurrentOutOfRange");
					}
					return this.currentElement;
				}
			}


			object IEnumerator.Current
			{
				get { return this.Current; }
			}
		}
		#endregion
        

        #region IStateManager Implementation
        void IStateManager.LoadViewState(object state)
        {
            // Slot 0 holds the log string and slot i+1 holds the state of child i. A log of
            // "0:0,1:3" inserts a fresh node at 0 and then removes the node at 3. This rebuilds
            // the same child positions that existed when the state was saved.
            object[] nodesState = (object[])state;
            if (nodesState != null) {
                if (nodesState[0] != null) {
                    string[] logItems = ((string)nodesState[0]).Split(',');
                    for (int i = 0; i < logItems.Length; i++) {
                        string[] logEntry = logItems[i].Split(':');
                        LogItemType type = (LogItemType)int.Parse(logEntry[0], CultureInfo.InvariantCulture);
                        int index = int.Parse(logEntry[1], CultureInfo.InvariantCulture);
                        switch(type) {
                            case LogItemType.Remove:
                                this.RemoveAt(index);
                                break;
                            case LogItemType.Clear:
                                this.Clear();
                                break;
                            case LogItemType.Insert:
                                if(owner != null && owner.Owner != null) {
                                    // Uses the grid's node factory when the owner chain reaches a
                                    // grid.
                                    AddAt(index, owner.Owner.CreateNode());
                                }
                                else {
                                    AddAt(index, new TreeGridNode());
                                }
                                break;
                        }
                    }
                }
                // Each child gets the state saved at the same position.
                for (int i = 0; i < nodesState.Length - 1; i++) {
                    if (nodesState[i + 1] != null && this[i] != null) {
                        ((IStateManager)this[i]).LoadViewState(nodesState[i + 1]);
                    }
                }
            }
        }

        object IStateManager.SaveViewState()
        {
            int savedNodesCount = this.Count;
            // The extra first slot holds the log.
            object[] nodesState = new object[savedNodesCount + 1];
            bool hasData = false;
            if (log != null && log.Count > 0)
            {
                StringBuilder lb = new StringBuilder();
                int logCount = 0;
                for (int i = 0; i < log.Count; i++)
                {
                    LogItem l = log[i];
                    // Untracked entries, made before tracking started, are not saved.
                    if (l.Tracked)
                    {
                        lb.Append((int)l.Type);
                        lb.Append(":");
                        lb.Append(l.Index);
                        if (i < log.Count - 1)
                        {
                            lb.Append(",");
                        }
                        logCount++;
                    }
                }
                if (logCount > 0)
                {
                    nodesState[0] = lb.ToString();
                    hasData = true;
                }
            }
            for (int i = 0; i < savedNodesCount; i++)
            {
                nodesState[i + 1] = ((IStateManager)this[i]).SaveViewState();
                if (nodesState[i + 1] != null)
                {
                    hasData = true;
                }
            }
            // Returning null stores nothing when neither the log nor any child has state.
            if (!hasData)
            {
                return null;
            }

            return nodesState;
        }

        /// <summary>
        /// Changes made from now on are logged as tracked, and every current child starts tracking
        /// too.
        /// </summary>
        void IStateManager.TrackViewState()
        {
            this.isTrackingViewState = true;
            for (int i = 0; i < this.Count; i++)
            {
                ((IStateManager)this[i]).TrackViewState();
            }
        }

        bool IStateManager.IsTrackingViewState
        {
            get
            {
                return this.isTrackingViewState;
            }
        }
        #endregion
        
        /// <summary>
        /// Marks every log entry as tracked, then every descendant through the children, so the
        /// whole structure is saved.
        /// </summary>
        internal void SetDirty() 
        {
            foreach (LogItem l in this.Log)
            {
                l.Tracked = true;
            }
            for (int i = 0; i < this.Count; i++)
            {
                this[i].SetDirty();
            }
        }

        private List<LogItem> Log {
            get {
                if (this.log == null) {
                    this.log = new List<LogItem>();
                }
                return this.log;
            }
        }
	}
}
