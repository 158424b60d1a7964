using System;

namespace Lib.NetExtension.Properties {
    using System.Diagnostics;
    using System.Resources;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources {
        
        private static ResourceManager resourceMan;
        
        private static CultureInfo resourceCulture;
        
        internal Resources() {
        }

        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("Lib.NetExtension.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string ArgumentValidation_CheckExpectedType_Type {
            get {
                return ResourceManager.GetString("ArgumentValidation_CheckExpectedType_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The value must be equal to.
        /// </summary>
        internal static string ArgumentValidation_Equal_The_value_must_be_equal_to {
            get {
                return ResourceManager.GetString("ArgumentValidation_Equal_The_value_must_be_equal_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The value must be greater or equal to .
        /// </summary>
        internal static string ArgumentValidation_GreaterOrEqual_The_value_must_be_greater_or_equal_to_ {
            get {
                return ResourceManager.GetString("ArgumentValidation_GreaterOrEqual_The_value_must_be_greater_or_equal_to_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Collection is empty.
        /// </summary>
        internal static string ArgumentValidation_NotEmpty_Collection_is_empty {
            get {
                return ResourceManager.GetString("ArgumentValidation_NotEmpty_Collection_is_empty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на String is empty.
        /// </summary>
        internal static string ArgumentValidation_NotEmptyString_String_is_empty {
            get {
                return ResourceManager.GetString("ArgumentValidation_NotEmptyString_String_is_empty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The number is infinity.
        /// </summary>
        internal static string ArgumentValidation_NotInfinity_The_number_is_infinity {
            get {
                return ResourceManager.GetString("ArgumentValidation_NotInfinity_The_number_is_infinity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The number is NaN.
        /// </summary>
        internal static string ArgumentValidation_NotNaN_The_number_is_NaN {
            get {
                return ResourceManager.GetString("ArgumentValidation_NotNaN_The_number_is_NaN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The number is negative.
        /// </summary>
        internal static string ArgumentValidation_NotNegative_The_number_is_negative {
            get {
                return ResourceManager.GetString("ArgumentValidation_NotNegative_The_number_is_negative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The number must be positive.
        /// </summary>
        internal static string ArgumentValidation_Positive_The_number_must_be_positive {
            get {
                return ResourceManager.GetString("ArgumentValidation_Positive_The_number_must_be_positive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type is not supported for comparison.
        /// </summary>
        internal static string BaseComparableDecoratorCore_CompareTo_Type_is_not_supported_for_comparison {
            get {
                return ResourceManager.GetString("BaseComparableDecoratorCore_CompareTo_Type_is_not_supported_for_comparison", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Value cannot be null.
        /// </summary>
        internal static string ObjectExtensions_GetValueOrThrow_Value_cannot_be_null {
            get {
                return ResourceManager.GetString("ObjectExtensions_GetValueOrThrow_Value_cannot_be_null", resourceCulture);
            }
        }
    }
}
