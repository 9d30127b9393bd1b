using System;

namespace LANDAREL {

/// A class that's equipped to do GetHashcode(), Equals(), ==, etc.
/// Useful if you have a class whose instances you want to use as keys
/// in hash tables but don't go out of your way to override the built-in methods
/// on System.object.
public abstract class Equatable<T> : IEquatable<T> where T : class, IEquatable<T> {
    /// Two instances of the same type should return the same value for this,
    /// if their fields hold to the definition of equality.
    public abstract override int GetHashCode();
    
    /// Implement this method if you expect to be compared with
    /// objects of the same type under definition of equality
    public abstract bool Equals(T other);
    
    /// <summary>
    /// "as T" yields null for an object of another type, so Equals(T) must return false for null.
    /// </summary>
    public override bool Equals(Object obj) {
        return Equals(obj as T);
    }

    /// Null safe (unlike default Equals())
    public static bool operator ==(Equatable<T> left, Equatable<T> right) {
        // The casts to object stop this operator from calling itself. When either side is null,
        // the result is true only if both are.
        if ((object)left == null || (object)right == null) {
            return Object.Equals(left, right);
        } else {
            return left.Equals(right);
        }
    }

    /// Negation of equality, null safe
    public static bool operator !=(Equatable<T> left, Equatable<T> right) {
        return !(left == right);
    }
}

}
