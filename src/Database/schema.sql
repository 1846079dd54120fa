-- Esquema de la base de datos de ValnoRio en Supabase (PostgreSQL): las tablas de los modelos de SupabaseModels.cs.

CREATE TABLE vk_usuarios_maestros (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    nombre_completo text NOT NULL,
    username text NOT NULL UNIQUE,
    pin_acceso text NOT NULL,
    activo boolean NOT NULL DEFAULT true,
    telefono_contacto text,
    interesado_erp boolean NOT NULL DEFAULT false,
    created_at timestamptz NOT NULL DEFAULT now()
);

-- Al eliminar una empresa se eliminan sus cajeros y su historial de consultas.
CREATE TABLE vk_empresas (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    maestro_id uuid NOT NULL REFERENCES vk_usuarios_maestros (id),
    erp_empresa_id uuid,
    razon_social text NOT NULL,
    rif text NOT NULL,
    banco_receptor text NOT NULL DEFAULT '0102',
    telefono_destino text NOT NULL,
    bdv_api_key text NOT NULL,
    modo_produccion boolean NOT NULL DEFAULT true,
    activa boolean NOT NULL DEFAULT true
);

CREATE TABLE vk_usuarios_operativos (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    empresa_id uuid NOT NULL REFERENCES vk_empresas (id) ON DELETE CASCADE,
    nombre_cajero text NOT NULL,
    identificador_caja text NOT NULL,
    username text NOT NULL UNIQUE,
    pin_acceso text NOT NULL,
    activo boolean NOT NULL DEFAULT true
);

-- Un cajero con consultas registradas no se puede eliminar (operador_id lo impide); se bloquea.
CREATE TABLE vk_auditoria_consultas (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    empresa_id uuid NOT NULL REFERENCES vk_empresas (id) ON DELETE CASCADE,
    operador_id uuid REFERENCES vk_usuarios_operativos (id),
    verificado_por_nombre text NOT NULL,
    fecha_hora_consulta timestamptz NOT NULL DEFAULT now(),
    telefono_destino text,
    cedula_pagador text NOT NULL,
    telefono_pagador text NOT NULL,
    referencia text NOT NULL,
    fecha_pago text NOT NULL,
    importe numeric(14, 2) NOT NULL,
    importe_texto text NOT NULL,
    banco_origen text NOT NULL,
    codigo_bdv integer,
    mensaje_bdv text NOT NULL,
    estatus_http integer NOT NULL,
    estado_interno text NOT NULL
);

-- Un pago (banco, referencia y fecha) se aprueba una sola vez por empresa, aunque dos cajeros lo verifiquen a la vez.
CREATE UNIQUE INDEX vk_auditoria_consultas_aprobado_unico ON vk_auditoria_consultas (empresa_id, banco_origen, referencia, fecha_pago)
    WHERE estado_interno = 'APROBADO';
