// Stand-in for the database server (PostgreSQL/MariaDB through an EF6 provider, none served here):
// rows live in lists kept for the life of the process, shared by every context instance.
// IdentityDbContext (IdentityEntityFramework.cs) hands these sets out from its Set<T>() override.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    internal static class MemoryStore
    {
        static readonly Dictionary<Type, List<object>> tables = new Dictionary<Type, List<object>>();
        static readonly Dictionary<Type, PropertyInfo> keys = new Dictionary<Type, PropertyInfo>();
        static readonly HashSet<object> stored = new HashSet<object>(new SameObject());
        class SameObject : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }
        internal static readonly object Sync = new object();

        // Rows are kept under the root class, so derived rows show through the base type's set and back.
        static Type Root(Type t) { while (t.BaseType != null && t.BaseType != typeof(object)) t = t.BaseType; return t; }

        static List<object> Table(Type t)
        {
            List<object> l;
            if (!tables.TryGetValue(Root(t), out l)) tables[Root(t)] = l = new List<object>();
            return l;
        }

        public static List<T> Rows<T>() { lock (Sync) return Table(typeof(T)).OfType<T>().ToList(); }

        // EF's key conventions: [Key], Id, <Type>Id / <Type>ID (case-insensitive), walking up the base classes.
        public static PropertyInfo Key(Type t)
        {
            lock (Sync)
            {
                PropertyInfo k;
                if (keys.TryGetValue(t, out k)) return k;
                var props = t.GetProperties();
                k = props.FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute), true));
                for (var b = t; k == null && b != null && b != typeof(object); b = b.BaseType)
                    k = props.FirstOrDefault(p => p.Name.Equals("Id", StringComparison.OrdinalIgnoreCase) || p.Name.Equals(b.Name + "Id", StringComparison.OrdinalIgnoreCase));
                return keys[t] = k;
            }
        }

        static bool IsEntity(Type t) { return t.IsClass && t != typeof(string) && Key(t) != null; }
        static string KeyText(object e) { var v = Key(e.GetType()).GetValue(e); return v == null ? null : v.ToString(); }

        public static object Find(Type t, object[] keyValues)
        {
            // Only a single key value is matched, compared as text; with two or more values, or a
            // null one, k is null and only a row whose key is null can match, whereas EF's Find
            // matches every part of a composite key and throws ArgumentException when the number
            // of values differs from the key's.
            var k = keyValues.Length == 1 && keyValues[0] != null ? keyValues[0].ToString() : null;
            lock (Sync) return Table(t).FirstOrDefault(r => t.IsInstanceOfType(r) && KeyText(r) == k);
        }

        // Adds the row (and new rows reachable from it), giving each a new int key when it has none.
        public static int Add(object e)
        {
            lock (Sync) { int n = Store(e); FixUp(); return n; }
        }

        static int Store(object e)
        {
            if (e == null || !IsEntity(e.GetType()) || stored.Contains(e)) return 0;
            var table = Table(e.GetType());
            var key = Key(e.GetType());
            if ((key.PropertyType == typeof(int) || key.PropertyType == typeof(long)) && Convert.ToInt64(key.GetValue(e)) == 0)
            {
                long next = table.Where(r => Key(r.GetType()).PropertyType == key.PropertyType).Select(r => Convert.ToInt64(Key(r.GetType()).GetValue(r))).DefaultIfEmpty(0).Max() + 1;
                key.SetValue(e, Convert.ChangeType(next, key.PropertyType));
            }
            table.Add(e);
            stored.Add(e);
            return 1 + StoreLinked(e);
        }

        static int StoreLinked(object e)
        {
            int n = 0;
            foreach (var p in Navigations(e.GetType()))
            {
                var v = p.Property.GetValue(e);
                if (v != null) foreach (var c in p.Many ? ((IEnumerable)v).Cast<object>().ToList() : new List<object> { v }) n += Store(c);
            }
            return n;
        }

        public static int Remove(object e)
        {
            lock (Sync)
            {
                var table = Table(e.GetType());
                var k = KeyText(e);
                var gone = table.Where(r => ReferenceEquals(r, e) || (r.GetType() == e.GetType() && k != null && KeyText(r) == k)).ToList();
                table.RemoveAll(gone.Contains);
                stored.ExceptWith(gone);
                // Unhook the removed rows from the navigation properties of the others, so SaveChanges does not store them again.
                foreach (var row in tables.Values.SelectMany(l => l).ToList())
                    foreach (var n in Navigations(row.GetType()))
                    {
                        var v = n.Property.GetValue(row);
                        if (v == null) continue;
                        if (!n.Many && gone.Contains(v)) n.Property.SetValue(row, null);
                        else if (n.Many) foreach (var g in gone.Where(n.Target.IsInstanceOfType)) typeof(ICollection<>).MakeGenericType(n.Target).GetMethod("Remove").Invoke(v, new[] { g });
                    }
                return gone.Count;
            }
        }

        // SaveChanges: stores new rows hung on stored ones, then fixes navigation properties up.
        public static int Save()
        {
            lock (Sync)
            {
                int n = tables.Values.SelectMany(l => l).ToList().Sum(r => StoreLinked(r));
                FixUp();
                return n;
            }
        }

        static Type CollectionOf(Type t)
        {
            var i = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ICollection<>) ? t : t.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));
            return i != null && IsEntity(i.GetGenericArguments()[0]) ? i.GetGenericArguments()[0] : null;
        }

        class Nav { public PropertyInfo Property, ForeignKey; public bool Many; public Type Target; }
        static readonly Dictionary<Type, List<Nav>> navs = new Dictionary<Type, List<Nav>>();

        // Reference navigations with their FK property, and collections of entities.
        static List<Nav> Navigations(Type t)
        {
            List<Nav> list;
            if (navs.TryGetValue(t, out list)) return list;
            list = new List<Nav>();
            var props = t.GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.CanRead && p.CanWrite && !p.IsDefined(typeof(NotMappedAttribute), true)).ToList();
            foreach (var p in props)
            {
                if (IsEntity(p.PropertyType))
                {
                    var fk = p.GetCustomAttribute<ForeignKeyAttribute>();
                    var names = fk != null ? new[] { fk.Name } : new[] { p.Name + "ID", p.Name + "_ID", p.PropertyType.Name + "ID", Key(p.PropertyType).Name };
                    var fkProp = props.FirstOrDefault(x => x.GetCustomAttribute<ForeignKeyAttribute>() != null && x.GetCustomAttribute<ForeignKeyAttribute>().Name == p.Name)
                        ?? names.Select(n => props.FirstOrDefault(x => x != Key(t) && x.Name.Equals(n, StringComparison.OrdinalIgnoreCase) && !IsEntity(x.PropertyType))).FirstOrDefault(x => x != null);
                    list.Add(new Nav { Property = p, ForeignKey = fkProp, Target = p.PropertyType });
                }
                else if (CollectionOf(p.PropertyType) != null)
                    list.Add(new Nav { Property = p, Many = true, Target = CollectionOf(p.PropertyType) });
            }
            return navs[t] = list;
        }

        static bool Unset(object v) { return v == null || (v is int && (int)v == 0) || (v is long && (long)v == 0) || (v is string && (string)v == ""); }

        // FK set → reference navigation set from the stored row; navigation set with no FK → FK from it;
        // collections → the rows whose FK points back to this row (new items in them get that FK first).
        static void FixUp()
        {
            var all = tables.Values.SelectMany(l => l).ToList();
            var index = all.GroupBy(r => Root(r.GetType())).ToDictionary(g => g.Key, g => g.GroupBy(KeyText).Where(x => x.Key != null).ToDictionary(x => x.Key, x => x.First()));
            foreach (var row in all)
                foreach (var n in Navigations(row.GetType()).Where(n => !n.Many && n.ForeignKey != null))
                {
                    var fk = n.ForeignKey.GetValue(row);
                    var target = n.Property.GetValue(row);
                    Dictionary<string, object> rows;
                    object found;
                    if (!Unset(fk) && index.TryGetValue(Root(n.Target), out rows) && rows.TryGetValue(fk.ToString(), out found) && n.Target.IsInstanceOfType(found))
                    { if (!ReferenceEquals(found, target)) n.Property.SetValue(row, found); }
                    else if (Unset(fk) && target != null && n.ForeignKey.PropertyType.IsAssignableFrom(Key(target.GetType()).PropertyType))
                        n.ForeignKey.SetValue(row, Key(target.GetType()).GetValue(target));
                }
            var children = new Dictionary<PropertyInfo, ILookup<string, object>>();
            var backs = new Dictionary<Tuple<Nav, Type>, PropertyInfo>();
            foreach (var row in all)
                foreach (var n in Navigations(row.GetType()).Where(n => n.Many))
                {
                    var key = Key(row.GetType());
                    PropertyInfo back;
                    if (!backs.TryGetValue(Tuple.Create(n, row.GetType()), out back)) backs[Tuple.Create(n, row.GetType())] = back = Navigations(n.Target).Where(b => !b.Many && b.ForeignKey != null && b.Target.IsInstanceOfType(row)).Select(b => b.ForeignKey).FirstOrDefault()
                        ?? n.Target.GetProperties().FirstOrDefault(x => (x.Name.Equals(row.GetType().Name + "ID", StringComparison.OrdinalIgnoreCase) || (x.Name == key.Name && key.Name.ToUpper() != "ID")) && x.PropertyType.IsAssignableFrom(key.PropertyType));
                    var rk = KeyText(row);
                    if (back == null || rk == null) continue;
                    var ci = typeof(ICollection<>).MakeGenericType(n.Target);
                    var coll = n.Property.GetValue(row);
                    if (coll == null)
                    {
                        var listType = typeof(List<>).MakeGenericType(n.Target);
                        if (!n.Property.PropertyType.IsAssignableFrom(listType)) continue;
                        n.Property.SetValue(row, coll = Activator.CreateInstance(listType));
                    }
                    foreach (var c in ((IEnumerable)coll).Cast<object>().Where(c => Unset(back.GetValue(c))).ToList()) back.SetValue(c, key.GetValue(row));
                    ILookup<string, object> byFk;
                    if (!children.TryGetValue(back, out byFk))
                        children[back] = byFk = all.Where(c => back.DeclaringType.IsInstanceOfType(c) && !Unset(back.GetValue(c))).ToLookup(c => back.GetValue(c).ToString());
                    var items = byFk[rk].Where(c => n.Target.IsInstanceOfType(c)).Union(((IEnumerable)coll).Cast<object>().Where(c => Convert.ToString(back.GetValue(c)) == rk)).ToList();
                    ci.GetMethod("Clear").Invoke(coll, null);
                    foreach (var c in items) ci.GetMethod("Add").Invoke(coll, new[] { c });
                }
        }
    }

    // A DbSet over the shared rows of T (DbSet<T>'s protected constructor is meant for such doubles).
    internal class MemorySet<T> : DbSet<T>, IQueryable<T>, IEnumerable<T>, IQueryable, IEnumerable where T : class
    {

        readonly Action<int> changed;
        public MemorySet(Action<int> changed) { this.changed = changed; }

        /// <summary>
        /// The row goes into the shared store at once, with any new int or long key assigned now,
        /// so every context and query sees it before SaveChanges; EF only marks the entity Added,
        /// then writes it and gets a database-generated key at SaveChanges. A null entity is
        /// skipped here, where EF's Add throws ArgumentNullException.
        /// </summary>
        public override T Add(T entity) { changed(MemoryStore.Add(entity)); return entity; }
        /// <summary>
        /// The row, and any other row of the same type with the same key, leaves the shared store
        /// at once; EF only marks the tracked entity Deleted and removes it from the database at
        /// SaveChanges.
        /// </summary>
        public override T Remove(T entity) { changed(MemoryStore.Remove(entity)); return entity; }
        public override T Find(params object[] keyValues) { return (T)MemoryStore.Find(typeof(T), keyValues); }
        public override string ToString() { return typeof(T).Name; }

        // Queries run by LINQ to Objects over a snapshot of the rows taken when they are enumerated.
        readonly IQueryable<T> query = new Rows().AsQueryable();
        class Rows : IEnumerable<T>
        {
            public IEnumerator<T> GetEnumerator() { return MemoryStore.Rows<T>().GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public IEnumerator<T> GetEnumerator() { return query.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get { return query.Expression; } }
        public IQueryProvider Provider { get { return query.Provider; } }
    }
}
