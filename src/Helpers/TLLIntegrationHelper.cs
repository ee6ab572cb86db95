namespace JalviTix.Helpers
{
    public static class TLLIntegrationHelper
    {
        // Licensing initialization data; supply the product's own value.
        public static byte[] InitChunk =
        {
            0x00
        };
    }

}
