/*
 * Common base for the interop holders; its static flag starts as true.
 */
namespace msclr { namespace interop {

    class context_node_base
    {
        public static bool _Needs_Context = true;
    }

}}
