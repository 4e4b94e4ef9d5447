/*
 * Contracts for components that work against a GingerContext. In-place editors and object
 * selectors report their outcome as a bool, and the selector hands back its chosen object through
 * an out parameter. Executable components either expose a result value or table, or take a table
 * as input. A value calculator evaluates a string expression within a context.
 */
using System;
using System.Data;

namespace GingerCore
{
    public interface IInplaceEditor : IGingerComponent, IDisposable, IGingerElement
    {
        bool Execute(GingerContext context);
    }

    public interface IObjectSelector
    {
        bool Select(GingerContext context, out object result);
    }

    public interface IResultGingerExecutableComponent : IGingerExecutableComponent, IGingerComponent, IDisposable, IGingerElement
    {
        object ResultValue { get; }
    }

    public interface ITableRequiedExecutableComponent : IGingerExecutableComponent, IGingerComponent, IDisposable, IGingerElement
    {
        void SetTable(DataTable table);
    }

    public interface ITableResultExecutableComponent : IGingerExecutableComponent, IGingerComponent, IDisposable, IGingerElement
    {
        DataTable ResultTable { get; }
    }

    public interface IValueCalculator
    {
        object Calculate(string expression, GingerContext context);
    }
}
