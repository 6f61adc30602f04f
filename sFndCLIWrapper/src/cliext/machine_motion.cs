/*
 * Gathers support types for the sFndCLIWrapper assembly: stateless tag classes, generic delegate
 * shapes and a comparer holder in cliext; an opaque exception_ptr struct whose Copy and Destroy
 * pass raw pointers on to Module1; a series of empty assembly-level CppInlineNamespaceAttribute
 * classes; module-support exception types; and the drive parameter enums. ModuleUninitializer is
 * the only code with shared state. Its static constructor creates a lock object and then a
 * singleton, and that singleton hooks DomainUnload and ProcessExit so that handlers pushed through
 * AddHandler run, newest first, when either event fires. ModuleLoadExceptionHandlerException
 * carries a nested exception next to the inner one and keeps it through ToString and
 * serialization.
 */
#pragma warning disable 28, 108

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Drawing;
using sFndCLIWrapper;

namespace cliext
{
    /// <summary>
    /// Holds no fields, so every instance is interchangeable and only the type itself tells one tag
    /// from another.
    /// </summary>
    class input_iterator_tag
    {
        /// <summary>
        /// Ignores its argument, so copying yields the same empty object as the default
        /// constructor, and a null argument is accepted.
        /// </summary>
        public input_iterator_tag(input_iterator_tag other)
        {
        }

        public input_iterator_tag()
        {
        }
    }

    /// <summary>
    /// Follows the same stateless pattern as input_iterator_tag, with a copy constructor that
    /// discards its argument.
    /// </summary>
    class output_iterator_tag
    {
        public output_iterator_tag(output_iterator_tag other)
        {
        }

        public output_iterator_tag()
        {
        }
    }

    /// <summary>
    /// Another stateless tag with a copy constructor that does nothing with the instance passed in.
    /// </summary>
    class _Int_iterator_tag
    {
        public _Int_iterator_tag(_Int_iterator_tag other)
        {
        }

        public _Int_iterator_tag()
        {
        }
    }

    /// <summary>
    /// The generic delegate shapes come in one-argument and two-argument forms, and the _noreturn
    /// variants return void instead of a TResult.
    /// </summary>
    delegate void binary_delegate_noreturn<TArg1, TArg2>(TArg1 arg1, TArg2 arg2);

    delegate TResult binary_delegate<TArg1, TArg2, TResult>(TArg1 arg1, TArg2 arg2);

    delegate void unary_delegate_noreturn<TArg>(TArg arg);

    delegate TResult unary_delegate<TArg, TResult>(TArg arg);

    /// <summary>
    /// The five unnamed_tag classes are identical and stateless and offer only a parameterless
    /// constructor, so their types are their only distinguishing feature.
    /// </summary>
    class unnamed_tag_1
    {
        public unnamed_tag_1()
        {
        }
    }

    class unnamed_tag_2
    {
        public unnamed_tag_2()
        {
        }
    }

    class unnamed_tag_3
    {
        public unnamed_tag_3()
        {
        }
    }

    class unnamed_tag_4
    {
        public unnamed_tag_4()
        {
        }
    }

    class unnamed_tag_5
    {
        public unnamed_tag_5()
        {
        }
    }

    /// <summary>
    /// Wraps a non-generic IComparer in a reference type so that it can be passed or stored as one
    /// object.
    /// </summary>
    class comparer_wrapper
    {
        public comparer_wrapper(IComparer _Comp)
        {
            // Stores the comparer exactly as given; a null comparer is accepted here, and any
            // failure only surfaces when _Mycomp is used.
            _Mycomp = _Comp;
        }

        internal IComparer _Mycomp;
    }
}

namespace std
{
    /// <summary>
    /// Reserves exactly 8 bytes with no managed fields, so managed code can hold and move the value
    /// but never reads its contents directly; all work on it goes through the pointer methods
    /// below.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct exception_ptr
    {
        /// <summary>
        /// Takes raw pointers, so callers must pin or own both locations for the whole call.
        /// </summary>
        [SpecialName]
        public unsafe static void Copy(exception_ptr* target, exception_ptr* source)
        {
            // A null target skips the call entirely, but a null source is still forwarded whenever
            // the target is non-null.
            if (target != null)
            {
                Module1.__ExceptionPtrCopy((void*)target, (void*)source);
            }
        }

        /// <summary>
        /// Unlike Copy, Destroy does no null test and hands the pointer on as received.
        /// </summary>
        [SpecialName]
        public unsafe static void Destroy(exception_ptr* target)
        {
            Module1.__ExceptionPtrDestroy((void*)target);
        }
    }
}

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAA
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    /// <summary>
                    /// Every CppInlineNamespaceAttribute constructor discards name, so the
                    /// attribute instance stores nothing. AllowMultiple lets several instances sit
                    /// on one assembly, and each differs only in the string written at the use
                    /// site.
                    /// </summary>
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAA
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAB
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    /// <summary>
                    /// Same empty constructor as the ScopeAA variant; only the enclosing namespace
                    /// separates these otherwise identical attribute classes.
                    /// </summary>
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAB
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAD
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAD
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc.cppcli
{
    namespace attributes
    {
        namespace ScopeAE
        {
            /// <summary>
            ///  Defines the CppInlineNamespaceAttribute class. </summary>
            [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
            class CppInlineNamespaceAttribute : Attribute
            {
                public CppInlineNamespaceAttribute(string name)
                {
                }
            }
        } // namespace ScopeAE
    } // namespace attributes
} // namespace vc.cppcli

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAF
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAF
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAG
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAG
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAH
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAH
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAI
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAI
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAJ
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAJ
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeAK
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeAK
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeC
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeC
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeD
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeD
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeE
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeE
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeF
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeF
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeG
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeG
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeH
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeH
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeI
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeI
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeJ
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeJ
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeK
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeK
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeL
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeL
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeM
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeM
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeN
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeN
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeO
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeO
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeQ
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeQ
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeR
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeR
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeV
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeV
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeW
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeW
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeX
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeX
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeY
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeY
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace vc
{
    namespace cppcli
    {
        namespace attributes
        {
            namespace ScopeZ
            {
                /// <summary>
                ///  Defines the CppInlineNamespaceAttribute class. </summary>
                [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
                class CppInlineNamespaceAttribute : Attribute
                {
                    /// <summary>
                    /// The last of the identical attribute classes; because each lives in its own
                    /// namespace, a reference to CppInlineNamespaceAttribute resolves to whichever
                    /// Scope namespace is in effect.
                    /// </summary>
                    public CppInlineNamespaceAttribute(string name)
                    {
                    }
                }
            } // namespace ScopeZ
        } // namespace attributes
    } // namespace cppcli
} // namespace vc

namespace ModuleSupport
{
    /// <summary>
    /// Inside ModuleSupport this class hides the name System.Exception, which is why the code here
    /// spells out global::System.Exception wherever the framework type is meant.
    /// </summary>
    [Serializable]
    class Exception : global::System.Exception
    {
        public Exception(string message, global::System.Exception innerException) : base(message, innerException)
        {
        }

        public Exception(string message) : base(message)
        {
        }

        /// <summary>
        /// The protected serialization constructor lets the [Serializable] type be rebuilt from
        /// SerializationInfo; each exception class here repeats this pattern.
        /// </summary>
        protected Exception(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    class ModuleLoadException : global::System.Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
        public ModuleLoadException(string message, global::System.Exception innerException) : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : base(message)
        {
        }

        protected ModuleLoadException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Takes four arguments in order: exception type, message, primary (inner) exception text
        /// and nested exception text. The section markers are printed even when a section is empty.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        /// <summary>
        /// The inner exception goes to the base class, while the third argument is kept separately
        /// through the NestedException property, so each of the two failures keeps its own stack
        /// trace.
        /// </summary>
        public ModuleLoadExceptionHandlerException(string message, global::System.Exception innerException, global::System.Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }

        /// <summary>
        /// Backed by nestedException, which starts null, so the getter returns null until a value
        /// is assigned by the constructor, by deserialization or by a caller.
        /// </summary>
        public global::System.Exception NestedException
        {
            get
            {
                return nestedException;
            }

            set
            {
                nestedException = value;
            }
        }

        /// <summary>
        /// Replaces the default exception text with both exception chains laid out in marked
        /// sections, using empty strings for any part that is missing.
        /// </summary>
        public override string ToString()
        {
            object[] p;
            string s;
            string t;
            // InnerException comes from the base class, and with no inner exception the primary
            // section is printed empty.
            if (InnerException != null)
            {
                t = InnerException.ToString();
            }
            else
            {
                t = string.Empty;
            }

            if (NestedException != null)
            {
                s = NestedException.ToString();
            }
            else
            {
                s = string.Empty;
            }

            // The array elements must follow the placeholder order in formatString: {0} type, {1}
            // message, {2} primary, {3} nested.
            p = new object[4];
            string a;
            string a1;
            string a2;
            // GetType gives the runtime type, so a subclass prints its own name in the header
            // line.
            Type t1 = GetType();
            p[0] = t1;
            // Message can come from a derived override, so a null result becomes an empty string
            // rather than being passed to the formatter.
            if (Message != null)
            {
                a2 = Message;
            }
            else
            {
                a2 = string.Empty;
            }

            p[1] = a2;
            // Exception.ToString can be overridden to return null, so t and s get the same
            // null-to-empty treatment as the message.
            if (t != null)
            {
                a1 = t;
            }
            else
            {
                a1 = string.Empty;
            }

            p[2] = a1;
            if (s != null)
            {
                a = s;
            }
            else
            {
                a = string.Empty;
            }

            p[3] = a;
            // For example, with no inner or nested exception the result is the type and message
            // line followed by two empty marked sections.
            return string.Format(formatString, p);
        }

        /// <summary>
        /// Adds the nested exception after the base fields under the key NestedException, declared
        /// as System.Exception.
        /// </summary>
        [System.Security.SecurityCritical]
        public override void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
        {
            global::System.Exception p;
            // Calling the base first keeps the standard message, inner exception and stack data in
            // the stream next to the extra entry.
            base.GetObjectData(info, context);
            Type t = typeof(global::System.Exception);
            p = NestedException;
            // A null nested exception is stored as a null entry, which the deserializing
            // constructor reads back as null.
            info.AddValue("NestedException", p, t);
        }

        /// <summary>
        /// Reverses GetObjectData. The key string and the declared type must match on both sides,
        /// or GetValue will not find the entry and deserialization fails.
        /// </summary>
        protected ModuleLoadExceptionHandlerException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            string p;
            Type t = typeof(global::System.Exception);
            p = "NestedException";
            // The cast accepts null, and any stored object that is not an exception makes the cast
            // throw.
            NestedException = (global::System.Exception)info.GetValue(p, t);
        }

        /// <summary>
        /// The null-forgiving initializer only hides the nullable warning; the field is still null
        /// until it is set.
        /// </summary>
        private global::System.Exception nestedException = null!;
    }

    /// <summary>
    /// Stores handlers on a non-generic Stack, so entries are not type-checked until
    /// SingletonDomainUnload casts them back to EventHandler.
    /// </summary>
    class ModuleUninitializer : Stack
    {
        /// <summary>
        /// One lock, shared by AddHandler and SingletonDomainUnload, so pushing and enumerating
        /// never overlap.
        /// </summary>
        private static object @lock;
        /// <summary>
        /// The single instance is created in the static constructor; since the instance constructor
        /// is private, no other instance is made by the code shown.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer;

        [System.Security.SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Monitor.Enter sets flag to true only once the lock is actually held, and the finally
            // block relies on it so that it never calls Exit on a lock it does not own.
            bool flag = false;
            // The constrained-region setup marks the try/finally so that its cleanup is prepared
            // ahead of time and the lock release is not held back by lazy preparation.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                global::System.Threading.Monitor.Enter(@lock, ref flag);
                // Prepares the handler ahead of time so that it can run inside the constrained
                // region during unload without needing preparation then.
                RuntimeHelpers.PrepareDelegate(handler);
                // Stack order is last in, first out, so a handler added later runs before every
                // handler added earlier.
                Push(handler);
            }
            finally
            {
                if (flag)
                {
                    global::System.Threading.Monitor.Exit(@lock);
                }
            }
        }

        /// <summary>
        /// Creates the lock before the singleton, so both exist before any static member, including
        /// AddHandler on _ModuleUninitializer, can be reached.
        /// </summary>
        [System.Security.SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        /// <summary>
        /// Hooks a single delegate into both events, so domain unload and process exit follow the
        /// same handler path.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler eventHandler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            // Nothing here removes the handlers from the stack, so each time either event is
            // raised, every pushed handler is invoked again.
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        /// <summary>
        /// PrePrepareMethod marks this method for ahead-of-time preparation, which fits its role as
        /// a handler running during unload or exit.
        /// </summary>
        [PrePrepareMethod]
        [System.Security.SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool flag = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // Holds the lock during the whole walk, so an AddHandler call from another thread
                // waits until every handler has returned.
                global::System.Threading.Monitor.Enter(@lock, ref flag);
                // Stack's enumerator yields the top item first; for example, if handlers A, B and
                // C were pushed in that order, they run as C, B, A.
                IEnumerator iEnumerator = GetEnumerator();
                try
                {
                    // Each handler gets the original event source and arguments. If a handler
                    // throws, the loop stops, later handlers are skipped, and the finally blocks
                    // still dispose the enumerator and release the lock.
                    while (iEnumerator.MoveNext())
                    {
                        ((EventHandler)iEnumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    object obj;
                    // The enumerator is disposed only if it implements IDisposable; otherwise this
                    // step is skipped.
                    obj = (object)iEnumerator as IDisposable;
                    if (obj != null)
                    {
                        ((IDisposable)obj).Dispose();
                    }
                }
            }
            finally
            {
                // flag stays false if Enter never took the lock, and in that case Exit is skipped,
                // since calling it would throw.
                if (flag)
                {
                    global::System.Threading.Monitor.Exit(@lock);
                }
            }
        }
    }

    /// <summary>
    /// Offers only a parameterless constructor, so the message is the base exception's default text
    /// and no inner exception can be attached.
    /// </summary>
    [Serializable]
    class OpenMPWithMultipleAppdomainsException : global::System.Exception
    {
        public OpenMPWithMultipleAppdomainsException() : base()
        {
        }

        protected OpenMPWithMultipleAppdomainsException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}

namespace sFndCLIWrapper
{
    /// <summary>
    /// The three access modes use the consecutive values 0 to 2, so a default-initialized field
    /// reads as ECAT_EE_ACCESS_MODE_RESERVED.
    /// </summary>
    public enum ECatEeAccessModes : int
    {
        ECAT_EE_ACCESS_MODE_RESERVED = 0,
        ECAT_EE_ACCESS_MODE_DIAG = 1,
        ECAT_EE_ACCESS_MODE_ECAT = 2,
    }

    /// <summary>
    /// Values rise in declaration order from AllVersions = 0. HasAcPowerRegister shares 5380 with
    /// ParamTypes.FactoryMotor, but as separate enum types they compare equal only after a cast to
    /// int.
    /// </summary>
    public enum Milestones : int
    {
        AllVersions = 0,
        HasLPB = 4097,
        HasIbPeak = 4106,
        HasAcPowerRegister = 5380,
        AcGreen = 5632,
        DualRMS = 5633,
        VBusAdjust = 5638,
        MinimumOperatingVolts = 5639,
        UserTempLimit = 5640,
        IndexAndIB = 5889,
        Version2R0 = 8192,
    }

    /// <summary>
    /// Groups run consecutively from Null = 0 to CommutationInfo = 18, so a default value is Null
    /// and any int outside 0 to 18 has no name.
    /// </summary>
    public enum ParamGroups : int
    {
        Null = 0,
        DriveInfo = 1,
        MotorInfo = 2,
        TuningInfo = 3,
        FoldbackInfo = 4,
        SafetyInfo = 5,
        MiscellaneousInfo = 6,
        NonDisplay = 7,
        MonitorInfo = 8,
        SpecialFunctions = 9,
        LogicPowerBack = 10,
        FactorySettings = 11,
        MotionConstraints = 12,
        ConfigurationInfo = 13,
        IOInfo = 14,
        StatusInfo = 15,
        ModeInfo = 16,
        Homing = 17,
        CommutationInfo = 18,
    }

    /// <summary>
    /// The values from ReadOnly through Tune are single bits (1 up to 8192), and the names after
    /// Tune are ORs of those bits. The enum has no [Flags] attribute, so ToString on a combination
    /// without a name prints the plain number.
    /// </summary>
    public enum ParamTypes : int
    {
        None = 0,
        ReadOnly = 1,
        Volatile = 2,
        NonVolatile = 4,
        RealTime = 8,
        ClearOnRead = 16,
        Ram = 32,
        Advanced = 64,
        InNodeCfg = 128,
        InMotorCfg = 256,
        InAllCfg = 512,
        InFactoryCfg = 1024,
        ResetShutdownRisk = 2048,
        MicroLoopCfg = 4096,
        Tune = 8192,
        /// <summary>
        /// For example, VolatileRealTime = Volatile 2 | RealTime 8 = 10, and ReadOnlyRealTime =
        /// ReadOnly 1 | RealTime 8 = 9.
        /// </summary>
        VolatileRealTime = 10,
        ReadOnlyRealTime = 9,
        /// <summary>
        /// ReadOnlyRealTimeClear adds ClearOnRead: 1 + 8 + 16 = 25.
        /// </summary>
        ReadOnlyRealTimeClear = 25,
        /// <summary>
        /// ReadWriteRealTime has the same value as RealTime (8), and NonVolatileReadWrite the same
        /// as NonVolatile (4). A read-write entry is simply one without the ReadOnly bit, and for
        /// these shared values Enum.ToString may return either name.
        /// </summary>
        ReadWriteRealTime = 8,
        ReadWriteRealTimeTune = 8200,
        /// <summary>
        /// RamRealTime = Ram 32 | RealTime 8 = 40, and ReadWriteRealTimeTune = 8 | Tune 8192 =
        /// 8200.
        /// </summary>
        RamRealTime = 40,
        NonVolatileReadWrite = 4,
        NonVolatileReadWriteAdvanced = 68,
        NonVolatileReadWriteRealTime = 12,
        /// <summary>
        /// Cfg = NonVolatile 4 | InNodeCfg 128 = 132. CfgTune adds Tune (132 + 8192 = 8324), and
        /// CfgAdvanced adds Advanced (132 + 64 = 196).
        /// </summary>
        Cfg = 132,
        CfgTune = 8324,
        CfgAdvanced = 196,
        /// <summary>
        /// FactoryCfg = 4 + 128 + InFactoryCfg 1024 = 1156, and FactoryCfgRealTime adds RealTime
        /// for 1164.
        /// </summary>
        FactoryCfg = 1156,
        FactoryCfgRealTime = 1164,
        /// <summary>
        /// Factory = NonVolatile 4 | InFactoryCfg 1024 = 1028, and MicroLoopFactory adds
        /// MicroLoopCfg 4096 for 5124.
        /// </summary>
        Factory = 1028,
        MicroLoopFactory = 5124,
        /// <summary>
        /// Motor = 4 + InMotorCfg 256 + MicroLoopCfg 4096 = 4356. MotorReset adds ResetShutdownRisk
        /// 2048 for 6404, and FactoryMotor adds InFactoryCfg 1024 for 5380.
        /// </summary>
        Motor = 4356,
        MotorReset = 6404,
        FactoryMotor = 5380,
        /// <summary>
        /// All is only NonVolatile 4 | InAllCfg 512 = 516, not a union of every bit, so (x &amp;
        /// All) == All does not mean x carries every flag.
        /// </summary>
        All = 516,
        /// <summary>
        /// In two's complement, -1 has every bit set, so a bit test such as HasFlag or (value &amp;
        /// flag) == flag on Unknown succeeds for any flag. Check for Unknown before testing bits.
        /// </summary>
        Unknown = -1,
    }
}
