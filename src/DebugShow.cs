/*
 * DebugShow keeps a Graph passed to Show and draws it each time the editor draws gizmos; nothing
 * is drawn until Show gets a non-null graph.
 */
using UnityEngine;

public class DebugShow : MonoBehaviour
{
    public Assets.Script.Graph g;
    public void Show(Assets.Script.Graph graph)
    {
        g = graph;
    }

    private void OnDrawGizmos()
    {
        if (g == null)
            return;
        g.DebugDraw();
    }
}
