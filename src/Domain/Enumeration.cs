/*
 * Base for enumeration-style classes whose instances carry an integer Id and a display Name;
 * GetAll collects them through reflection, and comparison and equality both go by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RateUs.Domain;

public abstract class Enumeration : IComparable {
    public int Id { get; private set; }
    public string Name { get; private set; }

    protected Enumeration(int id, string name) {
        (Id, Name) = (id, name);
    }

    public static IEnumerable<T> GetAll<T>() where T : Enumeration {
        // Only public static fields declared on T itself are read, so a public static field of
        // another type makes the Cast throw.
        var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
        return fields.Select(f => f.GetValue(null)).Cast<T>();
    }

    public int CompareTo(object obj) {
        var otherValue = (Enumeration)obj;
        return Id.CompareTo(otherValue.Id);
    }

    public override bool Equals(object obj) {
        if (obj is not Enumeration otherValue) {
            return false;
        }

        // Instances of two different subclasses that share an Id are not equal.
        var typeMatches = GetType() == obj.GetType();
        var valueMatches = Id.Equals(otherValue.Id);
        return typeMatches && valueMatches;
    }

    public override string ToString() => Name;
}
