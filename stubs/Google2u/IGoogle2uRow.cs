// Stand-in for the Google2u runtime (Litteratus): the interfaces the generated tables and rows implement.
namespace Google2u
{
    public interface IGoogle2uRow
    {
        int Length { get; }
        string this[int i] { get; }
        string GetStringDataByIndex(int index);
        string GetStringData(string colID);
    }

    // Marker interface of the generated table classes.
    public interface IGoogle2uDB { }
}
