/*
 * Builds a tree of lineage nodes in which each child gets a priority index in the order it calls
 * ResolvePriority. CreateChild only registers a child. GetChildWithPriority works for an index
 * only after a child has taken it, and IsChildrenPriorityResolved reports when every child has
 * resolved. DisposeTree clears the links level by level.
 */
using System;
using System.Collections.Generic;
using rallaren;

public class BloodLine : IDisposable {
    private BloodLine parent;

    private List<BloodLine> children = new List<BloodLine>();
    private List<BloodLine> prioritizedChildren = new List<BloodLine>();

    private bool resolved;
    private int priority;

    public BloodLine()
    {
        parent = null;
    }

    private BloodLine(BloodLine parent)
    {
        this.parent = parent;
    }

    public BloodLine Parent { get {
            return parent;
    } }
    public int Priority { get {
            return priority;
    } }

    public BloodLine CreateChild()
    {
        var newbie = new BloodLine(this);
        // newbieは優先順が決まってないから、この段階ではprioitizedChildrenに入ってない
        children.Add(newbie);

        return newbie;
    }

    public bool IsPriorityResolved()
    {
        return resolved;
    }

    public bool IsChildrenPriorityResolved()
    {
        return children.Count == prioritizedChildren.Count;
    }

    public void ResolvePriority()
    {
        // A root is marked resolved but keeps priority 0, because it has no parent table to join.
        resolved = true;

        if (parent == null)
        {
            return;
        }

        // 親の優先順位テーブルに自分を乗っけて
        // その時にもらった優先順番を記録しておいて
        // 後で子の並べ換えに使用する
        priority = parent.PrioritizeChild(this);
    }

    private int PrioritizeChild(BloodLine child)
    {
        prioritizedChildren.Add(child);

        // Priority is the zero-based arrival order: the first child to resolve gets 0, the second
        // gets 1.
        return prioritizedChildren.Count - 1;
    }

    public BloodLine GetChildWithPriority(int priority)
    {
        return prioritizedChildren[priority];
    }

    public static void DisposeTree(BloodLine root)
    {
		List<BloodLine> nodeContainer = new List<BloodLine>();
		List<BloodLine> nodeBuffer;

        nodeContainer.Add(root);

        while (nodeContainer.Count > 0)
		{
			// The next level is gathered before this level is disposed, because Dispose nulls the
			// children list.
			nodeBuffer = nodeContainer.Map(c => c.children).Flatten().ToList();
            nodeContainer.Each(c => c.Dispose());

            nodeContainer = nodeBuffer;
        }
    }

    public void Dispose()
    {
        parent = null;
        children = null;
        prioritizedChildren = null;
    }
}
