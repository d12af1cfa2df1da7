namespace MyBlocks
{
    /// <summary>
    /// Names a registered thing, such as "base:stone"; registries key their items by its text.
    /// </summary>
    public class Identifier
    {
        private readonly string _id;

        public Identifier(string id)
        {
            _id = id;
        }

        public override string ToString() => _id;
        public override bool Equals(object obj) => obj is Identifier other && other._id == _id;
        public override int GetHashCode() => _id.GetHashCode();
    }
}
