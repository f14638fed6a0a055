/*
 * Abstract node of a family tree of couples whose subclasses supply Children as OffspringCouple
 * lists. It stores generation, family line and an assigned BloodLine. It offers breadth-first,
 * depth-first and per-depth traversals and lookup by an index path. SortChildByBloodLinePriority
 * needs every child to have a BloodLine assigned first.
 */
using System;
using System.Collections.Generic;
using rallaren;

public abstract class Couple {
    private int generation;
    private int familyLine;
    private BloodLine bloodLine;

    public int Generation { get {
            return generation;
        } }
    public int FamilyLine { get {
            return familyLine;
        } }
    public BloodLine BloodLine { get {
            return bloodLine;
        } }

    abstract public List<OffspringCouple> Children { get; }

    public void SetGeneration(int generation)
    {
        this.generation = generation;
    }

    public void SetFamilyLine(int familyLine)
    {
        this.familyLine = familyLine;
    }

    public void ApplyToDescendent(Action<Couple> action)
    {
        action(this);

        var nodeContainer = new List<OffspringCouple>(Children);
        List<OffspringCouple> nodeBuffer;

        while (nodeContainer.Count > 0)
        {
            // Grandchildren are collected before acting on the current level, so the action
            // reaches levels in order, root first.
            nodeBuffer = nodeContainer.Map(c => c.Children).Flatten().ToList();
            nodeContainer.Each(c => action(c));

            nodeContainer.Clear();
            nodeContainer = nodeBuffer;
        }
    }

    public void ApplyDepthFirst(Action<Couple> action)
    {
        // 深さ優先探索しつつCoupleにアクションをあてる.
        // あえて再帰的に関数を呼んでなくてスタックを使っているのは
        // 余計な名前空間の汚染を回避したいため
        var stack = new Stack<Couple>();
        var reverseBuffer = new Stack<Couple>();

        stack.Push(this);

        while (stack.Count > 0)
        {
            var node = stack.Pop();

            action(node);

            // Children are pushed into a buffer and then pushed again, a double reversal that puts
            // the first child on top, so visits follow left-to-right preorder.
            node.Children.Each(c => reverseBuffer.Push(c));
            reverseBuffer.Each(c => stack.Push(c));
            reverseBuffer.Clear();
        }
    }

    public void ApplyToEachDepth(Action<List<Couple>, int> actionForCouplesAndDepth)
    {
        var depth = 0;

        List<Couple> nodeContainer = new List<Couple>();
        nodeContainer.Add(this);

        while (nodeContainer.Count > 0)
        {
            // The next level is collected before the action runs, so the action receives each
            // level whole, with depth 0 for this couple.
            var nodeBuffer = nodeContainer.Map(c => c.Children).Flatten().Cast<OffspringCouple, Couple>().ToList();
            actionForCouplesAndDepth(nodeContainer, depth);

            nodeContainer.Clear();
            nodeContainer = nodeBuffer;

            depth++;
        }
    }

    /// <summary>
    /// Dig the specified childIndices.
    /// たとえば、素直にIndex指定で掘っていく方法。
    /// </summary>
    /// <param name="childIndices">Child indices.</param>
    public OffspringCouple Dig(params int[] childIndices)
    {
        var target = this as Couple;

        foreach (var index in childIndices)
        {
            // Each index selects from the current node's Children, and an index out of range
            // throws. With no indices, this couple is returned through as, which gives null unless
            // it is an OffspringCouple.
            target = target.Children[index];
        }

        return target as OffspringCouple;
    }

    public void AssignBloodLine(BloodLine bloodLine)
    {
        this.bloodLine = bloodLine;
    }

    public void SortChildByBloodLinePriority()
    {
        // Ascending priority, so the child that resolved first sorts first.
        Children.Sort((left, right) => left.bloodLine.Priority - right.bloodLine.Priority);
    }
}
