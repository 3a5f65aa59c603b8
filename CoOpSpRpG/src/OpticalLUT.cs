/*
 * Precomputes four 128 by 128 tables for atmospheric scattering. For each view direction and
 * starting height they hold a Rayleigh and a Mie density at the start point, plus the optical
 * depth from there to the outer edge. Rows are view angles and columns are heights, flattened as
 * angle index times 128 plus height index. Altitudes are normalized so the inner radius is 0 and
 * the outer radius is 1, so both scale heights must be given in that unit.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    // Lookup table generator for the optical model
    class OpticalLUT
    {
        // Compute the optical depth along a ray through a spherical atmosphere
        public void MakeOpticalLUT(float fInnerRadius, float fOuterRadius, float fRayleighScaleHeight, float fMieScaleHeight,
                                   out float[] aRayleighDensity, out float[] aRayleighDepth, out float[] aMieDensityRatio, out float[] aMieDepth)
        {

            // The outer radius must exceed the inner radius; equal radii divide by zero.
            float fScale = 1.0f / (fOuterRadius - fInnerRadius);

            aRayleighDensity = new float[128 * 128];
            aRayleighDepth = new float[128 * 128];
            aMieDensityRatio = new float[128 * 128];
            aMieDepth = new float[128 * 128];

            int nStride = 0;
            for (int nAngleIndex = 0; nAngleIndex < 128; nAngleIndex++)
            {
                // Directions are spaced evenly in cosine, from straight up at index 0 (cos 1) to
                // nearly straight down at index 127 (cos -0.984).
                float fAngle = (float)Math.Acos(1.0f - 2.0f * nAngleIndex / (float)128);
                Vector3 v3SamplePoint2 = new Vector3((float)Math.Sin(fAngle), (float)Math.Cos(fAngle), 0.0f);

                for (int nHeightIndex = 0; nHeightIndex < 128; nHeightIndex++)
                {
                    // Heights run from the inner radius to one step below the outer radius; the
                    // tiny offset keeps the start just above the surface.
                    float fCameraRadius = 1e-6f + fInnerRadius + (fOuterRadius - fInnerRadius) * nHeightIndex / 128.0f;
                    Vector3 v3SamplePoint = new Vector3(0.0f, fCameraRadius, 0.0f);

                    float fC, fDet;
                    float fRayleighDepthValue;
                    float fMieDepthValue;
                    float fRayleighDensityValue;
                    float fMieDensityRatioValue;

                    // Ray-sphere test: points P + tD meet a sphere of radius R where t² + Bt + C =
                    // 0, with B = 2 P·D and C = |P|² - R².
                    float fDot = 2.0f * Vector3.Dot(v3SamplePoint, v3SamplePoint2);
                    float fCDot = fDot * fDot;

                    float fSPDot = Vector3.Dot(v3SamplePoint, v3SamplePoint);
                    fC = fSPDot - fInnerRadius * fInnerRadius;
                    fDet = fCDot - 4.0f * fC;

                    // No real roots, or both roots behind the start, means the ray misses the
                    // ground. This always holds at angle index 0, so the row-back read below never
                    // lands before the array start.
                    if (fDet < 0.0f || (0.5 * (-fDot - Math.Sqrt(fDet)) <= 0.0 && 0.5 * (-fDot + Math.Sqrt(fDet)) <= 0.0))
                    {
                        fRayleighDensityValue = (float)Math.Exp(-(fCameraRadius - fInnerRadius) * fScale / fRayleighScaleHeight);
                        fMieDensityRatioValue = (float)Math.Exp(-(fCameraRadius - fInnerRadius) * fScale / fMieScaleHeight);
                    }
                    else
                    {
                        // When the ray hits the ground, the previous angle row at the same height
                        // is reused, damped by 0.75. The damping compounds, so two rows in gives
                        // 0.5625 of the last value.
                        fRayleighDensityValue = aRayleighDensity[nStride - 128] * 0.75f;
                        fMieDensityRatioValue = aMieDensityRatio[nStride - 128] * 0.75f;
                    }
                    fC = fSPDot - fOuterRadius * fOuterRadius;
                    fDet = fCDot - 4.0f * fC;

                    // The far root is the exit distance through the outer sphere; dividing by 10
                    // gives the step length for ten samples.
                    float fFar = 0.5f * (-fDot + (float)Math.Sqrt(fDet)) / 10.0f;
                    float fFarScaled = fFar * fScale;
                    Vector3 ray = v3SamplePoint2 * fFar;

                    // Sampling starts at the middle of the first step, so the sum follows the
                    // midpoint rule.
                    v3SamplePoint += ray * 0.5f;

                    float fRayleighDepthSum = 0.0f;
                    float fMieDepthSum = 0.0f;
                    for (int nSample = 0; nSample < 10; nSample++)
                    {
                        fCameraRadius = v3SamplePoint.Length();
                        float fCameraScaled = (fCameraRadius - fInnerRadius) * fScale;
                        // The clamp keeps points that dip below the inner radius at zero altitude.
                        fCameraScaled = MathHelper.Max(0.0f, fCameraScaled);
                        float fAltitude = fCameraScaled;

                        fRayleighDepthSum += (float)Math.Exp(-fAltitude / fRayleighScaleHeight);
                        fMieDepthSum += (float)Math.Exp(-fAltitude / fMieScaleHeight);
                        v3SamplePoint += ray;
                    }
                    // Multiplying the summed densities by the normalized step length turns them
                    // into the depth integral estimate.
                    fRayleighDepthSum *= fFarScaled;
                    fMieDepthSum *= fFarScaled;
                    fRayleighDepthValue = fRayleighDepthSum;
                    fMieDepthValue = fMieDepthSum;

                    aRayleighDensity[nStride] = fRayleighDensityValue;
                    aRayleighDepth[nStride] = fRayleighDepthValue;
                    aMieDensityRatio[nStride] = fMieDensityRatioValue;
                    aMieDepth[nStride] = fMieDepthValue;

                    ++nStride;
                }
            }
        }
    }
}
