// Stand-in for the host framework's data layer (TorneTec.Hbc.Data) and its container, which can't
// be had outside the host: an in-memory store of objects, their attributes and their relations.
namespace TorneTec.Hbc.Data
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using torneTec.EIF.Container;

  public interface IObjectBase { }

  public interface IAccessTransaction { }

  public interface IDataAccessor<T>
  {
    T GetValue(IObjectBase obj);
    void SetValue(IObjectBase obj, T value);
  }

  public interface IRelationAccessor
  {
    IEnumerable<IObjectBase> TopNodes { get; }
    IEnumerable<IObjectBase> Children(IObjectBase parent);
  }

  /// <summary>
  /// The management access to the host's data: objects, their named attributes and named relations.
  /// </summary>
  public class Access
  {
    private readonly Dictionary<(IObjectBase, string), object> values = new Dictionary<(IObjectBase, string), object>();
    private readonly List<(string Relation, IObjectBase Parent, IObjectBase Child)> links = new List<(string, IObjectBase, IObjectBase)>();

    public Access DataAspect => this;

    public TransactionAspect TransactionAspect { get; } = new TransactionAspect();

    public IObjectBase NewObject() => new DataObject();

    /// <summary>
    /// Adds child to the relation under parent, after the children it has; a null parent makes it a top node.
    /// </summary>
    public void Link(string relation, IObjectBase parent, IObjectBase child) => this.links.Add((relation, parent, child));

    public IDataAccessor<T> GetDataAccessor<T>(string attribute) => new DataAccessor<T>(this, attribute);

    public IRelationAccessor GetRelationAccessor(string relation, Container container) => new RelationAccessor((Access)container[typeof(Access)], relation);

    private class DataObject : IObjectBase { }

    private class DataAccessor<T> : IDataAccessor<T>
    {
      private readonly Access access;
      private readonly string attribute;

      public DataAccessor(Access access, string attribute)
      {
        this.access = access;
        this.attribute = attribute;
      }

      public T GetValue(IObjectBase obj) => this.access.values.TryGetValue((obj, this.attribute), out object value) ? (T)value : default(T);

      public void SetValue(IObjectBase obj, T value)
      {
        if (this.access.TransactionAspect.OpenWrites == 0)
        {
          throw new InvalidOperationException("'" + this.attribute + "' can only be written inside a write transaction.");
        }
        this.access.values[(obj, this.attribute)] = value;
      }
    }

    private class RelationAccessor : IRelationAccessor
    {
      private readonly Access access;
      private readonly string relation;

      public RelationAccessor(Access access, string relation)
      {
        this.access = access;
        this.relation = relation;
      }

      public IEnumerable<IObjectBase> TopNodes => this.Children(null);

      public IEnumerable<IObjectBase> Children(IObjectBase parent) =>
        this.access.links.Where(l => l.Relation == this.relation && l.Parent == parent).Select(l => l.Child).ToList();
    }
  }

  public class TransactionAspect
  {
    internal int OpenWrites { get; private set; }

    public IAccessTransaction StartReadTransaction() => new Transaction();

    public void EndReadTransaction(IAccessTransaction transaction) { }

    public IAccessTransaction StartWriteTransaction(bool wait)
    {
      this.OpenWrites++;
      return new Transaction();
    }

    public void EndWriteTransaction(IAccessTransaction transaction) => this.OpenWrites--;

    private class Transaction : IAccessTransaction { }
  }
}

namespace torneTec.EIF.Container
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Named set of objects, one per type, handed to the relation accessors.
  /// </summary>
  public class Container
  {
    private readonly Dictionary<Type, object> items = new Dictionary<Type, object>();

    public Container(string name, string parentName) { }

    public void Add(Type type, object item) => this.items.Add(type, item);

    internal object this[Type type] => this.items[type];
  }
}
