/*
 * Fixed-capacity edge list filled in place by AddEdge.
 */
namespace Assets.Script
{
	public struct Neighbor
	{
		public Neighbor(int capacity)
		{
			this.edges = new Graph.Edge[capacity];
			this.Count = 0;
		}

		public Graph.Edge this[int index]
		{
			get
			{
				return this.edges[index];
			}
		}
		
		public Graph.Edge[] edges;

		public int Count;

		/// <summary>
		/// Count must stay below the constructor's capacity, or the array write throws.
		/// </summary>
		public void AddEdge(int nodeId, int level, float weight)
		{
			this.edges[this.Count].ToNodeId = nodeId;
			this.edges[this.Count].ToLevel = level;
			this.edges[this.Count].Weight = weight;
			this.Count++;
		}
	}
}
