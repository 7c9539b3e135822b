/*
 * Reusable delegate shapes. GenericDelegate takes zero to three arguments and returns nothing.
 * GenericReturnDelegate takes one to three arguments and returns its last type parameter.
 */
namespace Jalvirel
{
    public delegate void GenericDelegate();

    public delegate void GenericDelegate<T>(T value);

    public delegate void GenericDelegate<T, U>(T value1, U value2);

    public delegate void GenericDelegate<T, U, V>(T value1, U value2, V value3);

    public delegate U GenericReturnDelegate<T, U>(T value1);

    public delegate V GenericReturnDelegate<T, U, V>(T value1, U value2);

    public delegate W GenericReturnDelegate<T, U, V, W>(T value1, U value2, V value3);
}
