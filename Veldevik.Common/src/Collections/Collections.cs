namespace Veldevik.Common.Collections
{
    // The collection helpers' namespace; the licence files import it.
}
